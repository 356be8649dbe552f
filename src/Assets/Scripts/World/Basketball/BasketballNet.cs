/*
 * Builds a swinging 2D physics net at Start from nodes and links set up in the editor. Each link
 * becomes one spawned net part, placed midway between its two nodes and turned along the link, and
 * chosen links get an edge collider. A second pass hinges links whose start node is fixed and
 * joins each link's end, by spring, to every link that starts at that node. A last pass pairs up
 * loose links that end at the same node and joins their ends. Gizmos draw the links in the editor.
 */
using System.Collections.Generic;
using UnityEngine;

public class BasketballNet : MonoBehaviour
{
    public static readonly float LINK_SPRITE_LENGTH = 1;

    /// <summary>
    /// Each entry's x and y are cast to int and used as indices into m_nodes, giving the link's
    /// start node and end node.
    /// </summary>
    [ReorderableArray, SerializeField] private Vector2[]    m_links;
    /// <summary>
    /// Node indices; any valid link that starts at one of these is hinged to that node's world
    /// position.
    /// </summary>
    [ReorderableArray, SerializeField] private int[]        m_fixedNodes;
    [ReorderableArray, SerializeField] private Transform[]  m_nodes;
    /// <summary>
    /// Link indices whose spawned part has its EdgeCollider2D turned on.
    /// </summary>
    [ReorderableArray, SerializeField] private int[]        m_collisionLinks;
    [SerializeField]
    private GameObject m_netPartPrefab;

    /// <summary>
    /// Indexed in step with m_links; an entry stays null for a link with an out-of-range or
    /// unassigned node, and later passes skip it.
    /// </summary>
    private Rigidbody2D[] m_linkBodys;
    private float[] m_linkLengths;

    void Start()
    {
        m_linkBodys = new Rigidbody2D[m_links.Length];
        m_linkLengths = new float[m_links.Length];

        for (int i = 0; i < m_links.Length; ++i)
        {
            Vector2 link = m_links[i];

            // Links that fail this check get no part, so their entries in m_linkBodys and
            // m_linkLengths stay null and 0.
            if (m_nodes.IsIndexValid((int)link.x) && m_nodes.IsIndexValid((int)link.y) && m_nodes[(int)link.x] != null && m_nodes[(int)link.y] != null)
            {
                Vector2 node1Pos = m_nodes[(int)link.x].position;
                Vector2 node2Pos = m_nodes[(int)link.y].position;

                Vector2 diff = node1Pos - node2Pos;
                float length = diff.magnitude;
                // Used later to put joint anchors at the part's ends, e.g. nodes at (0,0) and
                // (2,0) give length 2, so the anchors sit 1 unit either side of the centre along
                // local x.
                m_linkLengths[i] = length;

                // The part sits at the midpoint, angled from node1 to node2; the joints below
                // treat its local left end as the start node and its right end as the end node.
                GameObject netPart = ExtentionsMethodsPool.Spawn(m_netPartPrefab, transform, (node1Pos + node2Pos) * 0.5f, Utils.GetDirectionAngle((node2Pos - node1Pos).normalized));
                m_linkBodys[i] = netPart.GetComponent<Rigidbody2D>();

                if (System.Array.Exists(m_collisionLinks, item => item == i))
                {
                    netPart.GetComponentInChildren<EdgeCollider2D>().enabled = true;
                }

                // Gives the part its authored endpoints so it can draw its sprite before physics
                // moves anything.
                BasketballNetPart netPartScript = netPart.GetComponent<BasketballNetPart>();
                netPartScript.SetStartPos(node1Pos);
                netPartScript.SetEndPos(node2Pos);
                
            }
        }

        // Runs as a separate pass so that springs can connect to parts spawned for links later in
        // the array.
        for (int i = 0; i < m_links.Length; ++i)
        {
            Vector2 link = m_links[i];
            int startNode = (int)link.x;
            int endNode = (int)link.y;
            if (m_nodes.IsIndexValid(startNode) && m_nodes.IsIndexValid(endNode) && m_nodes[startNode] != null && m_nodes[endNode] != null)
            {
                Vector2 startNodePos = m_nodes[startNode].position;
                float length = m_linkLengths[i];
                GameObject linkBody = m_linkBodys[i].gameObject;

                // No connected body is set, so connectedAnchor is a world point; the part's left
                // end is pinned to the fixed node's position.
                if (System.Array.Exists(m_fixedNodes, item => item == startNode))
                {
                    HingeJoint2D hinge = linkBody.AddComponent<HingeJoint2D>();
                    hinge.autoConfigureConnectedAnchor = false;
                    hinge.connectedAnchor = startNodePos;
                    hinge.anchor = Vector2.left * (length * 0.5f);
                }

                // Every link j that starts where link i ends gets a zero-distance spring from i's
                // right end to j's left end. A node shared by several links therefore gives link i
                // several springs.
                for (int j = 0; j < m_links.Length; ++j)
                {
                    int node = (int)m_links[j].x;
                    if (endNode == node && m_linkBodys[j] != null)
                    {
                        SpringJoint2D spring = linkBody.AddComponent<SpringJoint2D>();
                        spring.autoConfigureConnectedAnchor = false;
                        spring.connectedBody = m_linkBodys[j];
                        spring.connectedAnchor = Vector2.left * (m_linkLengths[j] * 0.5f);
                        spring.anchor = Vector2.right * (length * 0.5f);
                        spring.dampingRatio = 1;
                        spring.frequency = 7;
                        spring.autoConfigureDistance = false;
                        spring.distance = 0;
                    }
                }
            }
        }

        // Collects valid links whose end node starts no link in m_links, i.e. loose ends of the
        // net.
        List<int> endNodeIds = new List<int>();
        for (int i = 0; i < m_links.Length; i++)
        {
            int endNode = (int)m_links[i].y;
            if(m_linkBodys[i] != null && !System.Array.Exists(m_links, item => (int)item.x == endNode))
            {
                endNodeIds.Add(i);
            }
        }

        // For the first loose link, a partner is another loose link with the same end node. With
        // no partner it is dropped; otherwise their right ends are joined and both are removed. If
        // three share a node, the first two pair and the third is dropped.
        while(endNodeIds.Count > 0)
        {
            int linkId = endNodeIds[0];
            Vector2 link = m_links[linkId];
            int endNode = (int)link.y;
            float length = m_linkLengths[linkId];
            GameObject linkBody = m_linkBodys[linkId].gameObject;

            if (!endNodeIds.Exists(item => item != linkId && m_links[item].y == endNode))
            {
                endNodeIds.RemoveAt(0);
                continue;
            }
            int otherLinkId = endNodeIds.Find(item => item != linkId && m_links[item].y == endNode);
            SpringJoint2D spring = linkBody.AddComponent<SpringJoint2D>();
            spring.autoConfigureConnectedAnchor = false;
            spring.connectedBody = m_linkBodys[otherLinkId];
            spring.connectedAnchor = Vector2.right * (m_linkLengths[otherLinkId] * 0.5f);
            spring.anchor = Vector2.right * (length * 0.5f);
            spring.dampingRatio = 1;
            spring.frequency = 7;
            spring.autoConfigureDistance = false;
            spring.distance = 0;

            endNodeIds.Remove(otherLinkId);
            endNodeIds.RemoveAt(0);
        }
    }

    void Update()
    {
        
    }

    /// <summary>
    /// Uses the same validity test as Start, so invalid links are drawn nowhere.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        foreach (Vector2 link in m_links)
        {
            if (m_nodes.IsIndexValid((int)link.x) && m_nodes.IsIndexValid((int)link.y) && m_nodes[(int)link.x] != null && m_nodes[(int)link.y] != null)
            {
                Gizmos.DrawLine(m_nodes[(int)link.x].position, m_nodes[(int)link.y].position);
            }
        }
    }
}
