// Stand-in for PowerTools' SpriteAnimNodes: up to 10 attach points (local offsets) that animations would move; kept as data.
using UnityEngine;

namespace PowerTools
{
	public class SpriteAnimNodes : MonoBehaviour
	{
		public const int NUM_NODES = 10;
		[SerializeField] public Vector2[] m_nodePositions = new Vector2[NUM_NODES];

		// World position of a node: its local offset moved with the transform (without the transform's scale when ignoreOwnerScale).
		public Vector3 GetPosition(int nodeId, bool ignoreOwnerScale = false)
		{
			Vector2 local = GetLocalPosition(nodeId);
			Vector3 result = ignoreOwnerScale
				? transform.position + transform.rotation * new Vector3(local.x, local.y, 0f)
				: transform.TransformPoint(new Vector3(local.x, local.y, 0f));
			result.z = transform.position.z;
			return result;
		}

		public Vector2 GetLocalPosition(int nodeId)
		{
			return (nodeId >= 0 && nodeId < m_nodePositions.Length) ? m_nodePositions[nodeId] : Vector2.zero;
		}

		public void SetPosition(int nodeId, Vector2 localPosition) { m_nodePositions[nodeId] = localPosition; }
	}
}
