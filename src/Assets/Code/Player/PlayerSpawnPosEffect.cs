using UnityEngine;

public class PlayerSpawnPosEffect : MonoBehaviour
{
	[SerializeField] private TextMesh m_text = null;
	[SerializeField] private SpriteRenderer m_sprite = null;
	[SerializeField] private float m_time;
	[SerializeField] private GameObject m_effectOnSpawn = null;
	[SerializeField] private float m_effectOnSpawnLeadTime = 0.6f;

	// Use this for initialization
	void Start ()
	{
		m_text.GetComponent<Renderer>().sortingOrder = m_sprite.sortingOrder;
		m_sprite.gameObject.SetActive( false );
	}

	void MsgSetTime( float time )
	{
		m_time = time;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// update counter down
		m_time -= Time.deltaTime;

		// effect
		if ( m_time < m_effectOnSpawnLeadTime && m_time + Time.deltaTime > m_effectOnSpawnLeadTime )
		{
			// Fires once, on the frame the countdown crosses the lead time (0.62 → 0.58 with lead
			// 0.6). It never fires if the time starts below the lead.
			ExtentionsMethodsPool.Spawn( m_effectOnSpawn, transform.position );
			SystemAudio.Play( "SoundSpawn", transform );
		}

		// if counter gone, delete
		if ( m_time < 0.0f )
		{
			Destroy( gameObject );
			return;
		}
		// last 3 seconds is slightly faster
		else if ( m_time < 3.0f )
		{
			// On 0.25 s, off 0.25 s, versus 0.5 s each before.
			m_sprite.gameObject.SetActive( m_time % 0.5f < 0.25f );
		}
		// else regular flashing
		else
		{
			m_sprite.gameObject.SetActive( m_time % 1.0f < 0.5f );
		}

		// Rounds up, so 2.1 seconds shows "3".
		m_text.text = Mathf.CeilToInt( m_time ).ToString();
	}
}
