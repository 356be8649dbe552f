/*
 * Animates a GUI object's position and z rotation between per-transition start and end values over
 * a set time with a cubic ease. A transition is an index into m_data, started directly, on enable,
 * or by a StateMachine whose entered state's index picks the entry. StartTransition snaps to the
 * start values and resets the timer; Update then advances the timer and writes eased values each
 * frame. An optional callback fires once when the timer reaches the transition's time.
 * CoroutineWipe is a separate position wipe for any Transform that uses none of this state.
 */
using UnityEngine;
using System.Collections;

// A generic gui transition for Lerping position and rotation
// Has support for use with state machines, and can also be accessed directly
public class GuiTransitionLerp : MonoBehaviour
{
    [System.Serializable]
    private class TransitionData
    {
        /// <summary>
        /// An axis whose start and end are both zero is left untouched: start (0, -500) and end (0,
        /// 0) animates only y, from -500 to 0, and x stays where it was. Rotation follows the same
        /// rule with m_startRot and m_endRot.
        /// </summary>
        public Vector2 m_startPos = Vector2.zero;
        public Vector2 m_endPos = Vector2.zero;
        public float m_startRot;
        public float m_endRot;
        public float m_time = 1.0f;
    }

    [SerializeField]
    private TransitionData[] m_data;
    [SerializeField]
    private bool m_useStateMachine;
    // Set this to -1 to ignore
    [SerializeField]
    private int m_startOnEnable = -1;

    private float m_timer;
    private bool m_started;
    private int m_transitionId;
    private StateMachine m_stateMachine;
    private RectTransform m_transform;
    private System.Action m_actionOnComplete;

    public void SetStartOnEnable(int value = -1)
    {
        m_startOnEnable = value;
    }

    public void SetUseStateMachine(bool value)
    {
        m_useStateMachine = value;
    }

    /// <summary>
    /// Cast to int, In selects m_data[0] and Out selects m_data[1].
    /// </summary>
    public enum eType { In, Out }

    public void StartTransition(eType type, System.Action actionOnComplete = null)
    {
        StartTransition((int)type, actionOnComplete);
    }

    public void StartTransition(int id, System.Action actionOnComplete = null)
    {
        if (m_transform == null)
        {
            m_transform = GetComponent<RectTransform>();
        }

        // An out-of-range id returns before any state changes, so a running transition carries on.
        if(!m_data.IsIndexValid(id))
        {
            return;
        }

        m_started = true;
        m_transitionId = id;
        m_timer = 0.0f;

        // Writing the start values now keeps the object from showing its previous position for a
        // frame before Update first runs. Position uses anchoredPosition when a RectTransform
        // exists, otherwise localPosition with z preserved.
        if (m_data[m_transitionId].m_startPos != Vector2.zero || m_data[m_transitionId].m_endPos != Vector2.zero)
        {
            Vector2 currPos = m_transform != null ? m_transform.anchoredPosition : (Vector2)transform.localPosition;
            if (m_data[m_transitionId].m_startPos.x != 0 || m_data[m_transitionId].m_endPos.x != 0)
                currPos.x = m_data[m_transitionId].m_startPos.x;
            if (m_data[m_transitionId].m_startPos.y != 0 || m_data[m_transitionId].m_endPos.y != 0)
                currPos.y = m_data[m_transitionId].m_startPos.y;

            if (m_transform != null)
                m_transform.anchoredPosition = currPos;
            else
                transform.localPosition = currPos.WithZ(transform.localPosition.z);
        }
        if (m_data[m_transitionId].m_startRot != 0 || m_data[m_transitionId].m_endRot != 0)
        {
            transform.localEulerAngles = new Vector3(0.0f, 0.0f, m_data[m_transitionId].m_startRot);
        }
        m_actionOnComplete = actionOnComplete;
    }

    public bool GetFinished()
    {
        // Reads the entry last started, or entry 0 before any start. The test is strictly greater,
        // so when the timer equals m_time exactly this is false even though the completion
        // callback has already fired.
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
            // m_useStateMachine is checked again inside the callback, so SetUseStateMachine(false)
            // after Awake stops state changes from driving transitions.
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
            // m_started is never cleared, so after completion the timer keeps growing and values
            // keep being written each frame with a ratio above 1.
            m_timer += Time.deltaTime;
            float timeFactor = Utils.EaseCubic(m_timer / m_data[m_transitionId].m_time);

            if (m_data[m_transitionId].m_startPos != Vector2.zero || m_data[m_transitionId].m_endPos != Vector2.zero)
            {
                Vector2 currPos = m_transform != null ? m_transform.anchoredPosition : (Vector2)transform.localPosition;
                if (m_data[m_transitionId].m_startPos.x != 0 || m_data[m_transitionId].m_endPos.x != 0)
                    currPos.x = Mathf.Lerp(m_data[m_transitionId].m_startPos.x, m_data[m_transitionId].m_endPos.x, timeFactor);
                if (m_data[m_transitionId].m_startPos.y != 0 || m_data[m_transitionId].m_endPos.y != 0)
                    currPos.y = Mathf.Lerp(m_data[m_transitionId].m_startPos.y, m_data[m_transitionId].m_endPos.y, timeFactor);

                if (m_transform != null)
                    m_transform.anchoredPosition = currPos;
                else
                    transform.localPosition = currPos.WithZ(transform.localPosition.z);
            }
            if (m_data[m_transitionId].m_startRot != 0 || m_data[m_transitionId].m_endRot != 0)
            {
                transform.localEulerAngles = Vector3.zero.WithZ(Mathf.LerpAngle(m_data[m_transitionId].m_startRot, m_data[m_transitionId].m_endRot, timeFactor));
            }
            // Fires only on the frame the timer crosses m_time. With m_time 1.0 and the timer
            // moving from 0.98 to 1.01, the old value is below and the new one at or above, so the
            // callback runs once and is then cleared.
            if (m_actionOnComplete != null && m_timer - Time.deltaTime < m_data[m_transitionId].m_time && m_timer >= m_data[m_transitionId].m_time)
            {
                m_actionOnComplete();
                m_actionOnComplete = null;
            }
        }
    }

    /// <summary>
    /// The caller runs this as a coroutine; it steps once per frame until the timer reaches time,
    /// then writes the position at the final ratio.
    /// </summary>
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
