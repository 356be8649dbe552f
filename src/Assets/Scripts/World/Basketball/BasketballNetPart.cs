/*
 * Draws one net segment's sprite between a start point and an end point that are recomputed on
 * each physics step. The end point is the mean of both anchor ends of every spring joint on this
 * part. That point is pushed into each joined part as a start sample. A part's start is the mean
 * of the samples received since its last FixedUpdate, and the tally then resets. Samples pushed by
 * parts that run later in the step are therefore used on the next step.
 */
using UnityEngine;

public class BasketballNetPart : MonoBehaviour
{
    private Vector2 m_startPos;
    private Vector2 m_endPos;

    private SpringJoint2D[] m_joints;
    private BasketballNetPart[] m_joinedParts;
    private SpriteRenderer m_sprite;

    private float m_numStartPoints = 0;
    private Vector2 m_startPosTally;

    public void SetStartPos(Vector2 startPos)
    {
        // A part with no springs that already holds one sample takes any later point as its end
        // instead. Before Start, m_joints is null, so this also applies to the net's setup calls.
        if ((m_joints == null || m_joints.Length == 0) && m_numStartPoints > 0f)
        {
            m_endPos = startPos;
            return;
        }

        m_startPosTally += startPos;
        ++m_numStartPoints;
    }

    public void SetEndPos(Vector2 pos)
    {
        m_endPos = pos;
    }

    void Start()
    {
        m_joints = GetComponents<SpringJoint2D>();
        m_sprite = GetComponentInChildren<SpriteRenderer>();

        if(m_joints != null)
        {
            // Indexed in step with m_joints, so m_joinedParts[i] is the part on the far side of
            // joint i.
            m_joinedParts = new BasketballNetPart[m_joints.Length];
            for (int i = 0; i < m_joints.Length; ++i)
            {
                m_joinedParts[i] = m_joints[i].connectedBody.GetComponent<BasketballNetPart>();
            }
        }

        if(m_numStartPoints > 0)
        {
            // Averages the samples pushed during setup, before the first physics step.
            m_startPos = m_startPosTally / m_numStartPoints;
        }
    }

    void FixedUpdate()
    {
        if (m_numStartPoints > 0)
        {
            m_startPos = m_startPosTally / m_numStartPoints;
        }

        if (m_joints != null && m_joints.Length > 0)
        {
            m_endPos = Vector2.zero;
            for (int i = 0; i < m_joints.Length; ++i)
            {
                SpringJoint2D joint = m_joints[i];
                Vector2 jointPos = transform.TransformPoint(joint.anchor);
                Vector2 connectedPos = joint.connectedBody.transform.TransformPoint(joint.connectedAnchor);
                m_endPos += jointPos + connectedPos;
            }
            // E.g. with two joints, four world points are summed and divided by 4.
            m_endPos /= m_joints.Length * 2; // times 2 because each joint is counted twice

            for (int i = 0; i < m_joints.Length; ++i)
            {
                m_joinedParts[i].SetStartPos(m_endPos);
            }
        }

        Vector2 diff = m_endPos - m_startPos;
        float length = Utils.NormalizeMag(ref diff) + 0.2f;
        // Divided by the child's x scale so the drawn width equals length, e.g. length 1.2 at
        // localScale.x 2 gives size.x 0.6.
        m_sprite.size = m_sprite.size.WithX(length / m_sprite.transform.localScale.x);
        m_sprite.transform.position = (m_startPos + m_endPos) * 0.5f;
        m_sprite.transform.eulerAngles = new Vector3(0, 0, diff.GetDirectionAngle());

        // Clears the tally so the next step averages only the samples pushed after this one.
        m_numStartPoints = 0;
        m_startPosTally = Vector2.zero;
    }
}
