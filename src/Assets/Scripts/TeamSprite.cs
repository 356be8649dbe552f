/*
 * Colours and reskins this object's SpriteRenderer, and optionally a particle system, from
 * per-team arrays at Start. The team comes from SetTeam or MsgSetTeam if either runs before Start.
 * Otherwise it comes from TeamId.FindTeam, falling back to TeamId.eTeams.None. Setting the team
 * after Start only changes m_team.
 */
using UnityEngine;

public class TeamSprite : MonoBehaviour {

    [Tooltip("Slot 2 can  be used for 'no team'")]
    [SerializeField]
    private Color[] m_colours;

    [SerializeField]
    private Sprite[] m_sprites;

    [SerializeField]
    private ParticleSystem m_setParticleColor;

    /// <summary>
    /// -1 means no team has been set yet.
    /// </summary>
    private int m_team = -1;

    public void SetTeam( int teamId ) {
        m_team = teamId;
    }

    void MsgSetTeam( int teamId ) {
        SetTeam( teamId );
    }

    void Start() {
        if( m_team < 0 ) {
            m_team = TeamId.FindTeam( gameObject );
        }
        if( m_team < 0 ) {
            m_team = (int)TeamId.eTeams.None;
        }

        // The colour and the sprite are each applied only when m_team passes IsIndexValid for that
        // array, so either array can be shorter than the other.
        if( m_colours.IsIndexValid( m_team ) ) {
            var renderer = GetComponent<SpriteRenderer>();
            if( renderer != null ) {
                renderer.color = m_colours[ m_team ];
            }
            if( m_setParticleColor != null ) {
                var main = m_setParticleColor.main;
                main.startColor = m_colours[ m_team ];
            }
        }

        if( m_sprites.IsIndexValid( m_team ) ) {
            var renderer = GetComponent<SpriteRenderer>();
            if( renderer != null ) {
                renderer.sprite = m_sprites[ m_team ];
            }
        }
    }
}
