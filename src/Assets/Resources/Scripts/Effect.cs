/*
 * Plays an optional sprite animation on start or respawn, then despawns the object after a set
 * time, when its animation ends, or both.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Effect : MonoBehaviour
{
    [SerializeField] AnimationClip m_animation = null;
    [SerializeField] float m_destroyAfterTime = 0f;
    private float m_timer = 0f;
    [SerializeField] bool m_destroyOnAnimEnd = true;

    private PowerTools.SpriteAnim m_anim = null;

    /// <summary>
    /// Reuses Start, so a respawned object resets its timer and restarts its clip.
    /// </summary>
    void OnSpawn()
    {
        Start();
    }

    void Start()
    {
        m_timer = 0f;

        m_anim = GetComponent<PowerTools.SpriteAnim>();
        if (m_animation != null && m_anim != null)
        {
            m_anim.Play(m_animation);
        }
    }

    void Update()
    {
        // A time of 0 or less turns the timer off.
        if(m_destroyAfterTime > 0f)
        {
            m_timer += Time.deltaTime;
            if (m_timer > m_destroyAfterTime)
            {
                gameObject.Despawn();
            }
        }

        // Without a SpriteAnim this check never despawns.
        if (m_destroyOnAnimEnd && m_anim != null && !m_anim.IsPlaying())
        {
            gameObject.Despawn();
        }
    }
}
