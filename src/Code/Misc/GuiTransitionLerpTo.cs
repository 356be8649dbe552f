/*
 * Moves a GUI object from wherever it currently is toward a target position and z angle stored per
 * transition, over a set time with a cubic ease. StartTransition caches the current position and
 * angle as the starting point and resets the timer. Update then interpolates only the channels
 * chosen by the m_type bitmask and fires an optional callback once when the timer reaches the
 * transition's time. Transitions start directly, on enable, from StateMachine state changes by
 * index, or are applied at once with SetPosition.
 */
using UnityEngine;
using System.Collections;

// A generic gui transition for lerping to a defined position or rotation
// Has support for use with state machines and can also be accessed directly
public class GuiTransitionLerpTo : MonoBehaviour
{
    [System.Serializable]
    private class TransitionData
    {
        public Vector2 m_position = Vector2.zero;
        public float m_angle;
        public float m_time = 1.0f;
    }

    public enum eType
    {
        /// <summary>
        /// Bit flags combined into m_type; for example 3 selects X and Y, so the object moves but
        /// its angle is left alone.
        /// </summary>
        PositionX = 1 << 0,
        PositionY = 1 << 1,
        Angle = 1 << 2,
    }

    [BitMask(typeof(eType))]
    [SerializeField]
    private int m_type = -1;
    [ReorderableArray]
    [SerializeField]
    private TransitionData[] m_data;
    [SerializeField]
    private bool m_useStateMachine;
    // Set this to -1 to ignore
    [SerializeField]
    private int m_startOnEnable = -1;

    private Vector2 m_currPos = Vector2.zero;
    private float m_timer;
    private bool m_started;
    private int m_transitionId;
    private StateMachine m_stateMachine;
    private RectTransform m_transform;
    private System.Action m_actionOnComplete;
    private float m_currAng;

    public void SetStartOnEnable(int value = -1)
    {
        m_startOnEnable = value;
    }

    public void SetUseStateMachine(bool value)
    {
        m_useStateMachine = value;
    }

    /// <summary>
    /// Starts the transition, sets the timer to the full time and runs Update at once, so the
    /// object lands on the target this frame instead of easing there. Update first adds one frame's
    /// deltaTime, so the ratio passed to the ease is slightly above 1.
    /// </summary>
    public void SetPosition(int id)
    {
        StartTransition(id);
        m_timer = m_data[m_transitionId].m_time;
        Update();
    }

    public void StartTransition(int id, System.Action actionOnComplete = null)
    {
        if (m_transform == null)
        {
            m_transform = GetComponent<RectTransform>();
        }

        if (!m_data.IsIndexValid(id))
        {
            return;
        }

        m_started = true;
        m_transitionId = id;
        m_timer = 0.0f;

        // Cache current pos to lerp from
        m_currPos = m_transform != null ? m_transform.anchoredPosition : (Vector2)transform.localPosition;

        // Cache current rot to lerp from
        m_currAng = transform.localEulerAngles.z;

        m_actionOnComplete = actionOnComplete;
    }

    public bool GetFinished()
    {
        return m_timer > m_data[m_transitionId].m_time;
    }

    public float GetTime() { return m_data[m_transitionId].m_time; }

    public bool GetFinished(int transitionId)
    {
        return m_transitionId == transitionId && GetFinished();
    }

    void Awake()
    {
        if (m_useStateMachine)
        {
            m_stateMachine = GetComponent<StateMachine>();
            // As in the re-check above, clearing m_useStateMachine later stops state changes from
            // restarting transitions.
            m_stateMachine.RegisterEnterCallback((string old, string newstate) => { if (m_useStateMachine) StartTransition(m_stateMachine.GetStateIndex(newstate)); });
        }
    }

    void OnEnable()
    {
        if (m_startOnEnable >= 0)
            StartTransition(m_startOnEnable);
    }

    void Update()
    {
        if (m_started && m_transitionId >= 0)
        {
            bool posX = ((m_type & (int)eType.PositionX) != 0);
            bool posY = ((m_type & (int)eType.PositionY) != 0);
            bool angle = ((m_type & (int)eType.Angle) != 0);

            m_timer += Time.deltaTime;
            float timeFactor = Utils.EaseCubic(m_timer / m_data[m_transitionId].m_time);

            if (posX || posY)
            {
                // Channels not selected in m_type keep their live value, not the cached start.
                Vector2 currPos = m_transform != null ? m_transform.anchoredPosition : (Vector2)transform.localPosition;
                if (posX)
                    currPos.x = Mathf.Lerp(m_currPos.x, m_data[m_transitionId].m_position.x, timeFactor);
                if (posY)
                    currPos.y = Mathf.Lerp(m_currPos.y, m_data[m_transitionId].m_position.y, timeFactor);

                if (m_transform != null)
                    m_transform.anchoredPosition = currPos;
                else
                    transform.localPosition = currPos.WithZ(transform.localPosition.z);
            }
            if (angle)
            {
                // LerpAngle takes the shorter way round: a cached 350 and a target of 10 turn 20
                // degrees through 0, not 340 degrees back. x and y rotation are reset to zero.
                transform.localEulerAngles = Vector3.zero.WithZ(Mathf.LerpAngle(m_currAng, m_data[m_transitionId].m_angle, timeFactor));
            }
            // Runs once, on the frame the timer goes from below m_time to at or above it.
            if (m_actionOnComplete != null && m_timer - Time.deltaTime < m_data[m_transitionId].m_time && m_timer >= m_data[m_transitionId].m_time)
            {
                m_actionOnComplete();
                m_actionOnComplete = null;
            }
        }
    }

    public static IEnumerator CoroutineWipe(Transform transform, Vector2 startPos, Vector2 endPos, float time)
    {
        float timer = 0.0f;
        transform.localPosition = startPos.WithZ(transform.localPosition.z);

        while (timer < time)
        {
            timer += Time.deltaTime;
            transform.localPosition = Vector2.Lerp(startPos, endPos, Utils.EaseCubic(timer / time)).WithZ(transform.localPosition.z);
            yield return new WaitForEndOfFrame();
        }

        // Make sure we're in the correct position when this is done.
        transform.localPosition = Vector2.Lerp(startPos, endPos, Utils.EaseCubic(timer / time)).WithZ(transform.localPosition.z);
    }
}
