// Stand-in for ToJ's Mask (sprite masking component): its settings kept as data, nothing is drawn.
using UnityEngine;

namespace ToJ
{
	public class Mask : MonoBehaviour
	{
		[SerializeField] bool m_isMaskingEnabled = true;
		int m_lastUpdateFrame = -1;

		public bool IsMaskingEnabled { get { return m_isMaskingEnabled; } set { m_isMaskingEnabled = value; } }

		// Re-applies the mask to the masked renderers; here it records when (forced, or when enabled and not done this frame).
		public void UpdateMasking(bool forced)
		{
			if (!forced && (!m_isMaskingEnabled || m_lastUpdateFrame == Time.frameCount)) return;
			m_lastUpdateFrame = Time.frameCount;
		}
	}
}
