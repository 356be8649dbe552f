/*
 * Shows a team-coloured splat. Awake gives both sprites a random rotation and hides all three
 * parts, and receiving a team id colours the parts and then shows them.
 */
using UnityEngine;

public class EffectSquish : MonoBehaviour
{
    [SerializeField] GameObject m_particle = null;
    [SerializeField] GameObject m_spriteLight = null;
    [SerializeField] GameObject m_spriteDark = null;

    /// <summary>
    /// The parts stay hidden until this is called, and each part needs a TeamSprite component.
    /// </summary>
    void MsgSetTeam( int teamId )
    {
        m_spriteLight.GetComponent<TeamSprite>().SetTeam(teamId);
        m_spriteDark.GetComponent<TeamSprite>().SetTeam(teamId);
        m_particle.GetComponent<TeamSprite>().SetTeam(teamId);

        m_spriteLight.SetActive(true);
        m_spriteDark.SetActive(true);
        m_particle.SetActive(true);
    }

    void Awake()
    {
        m_spriteLight.transform.eulerAngles = new Vector3(0, 0, Random.value * 360f);
        m_spriteDark.transform.eulerAngles = new Vector3(0, 0, Random.value * 360f);

        m_spriteLight.SetActive(false);
        m_spriteDark.SetActive(false);
        m_particle.SetActive(false);
    }
}
