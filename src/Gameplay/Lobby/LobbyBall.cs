/*
 * Follows its parent's pose minus an offset that AddSnapOffset adds to and each physics step
 * shrinks toward zero. Falling below y = -8 makes the lobby respawn it.
 */
using UnityEngine;

public class LobbyBall : MonoBehaviour
{
	[SerializeField] private float m_lerpSpeed = 1f;

	private Vector2 m_offset = Vector2.zero;

	public void AddSnapOffset(Vector2 offset)
	{
		m_offset += offset;
	}

	private void Start()
	{
		m_offset = Vector2.zero;
	}

	private void FixedUpdate()
	{
		m_offset = Vector2.MoveTowards(m_offset, Vector2.zero, m_lerpSpeed * Time.fixedDeltaTime);
		m_offset = Vector2.Lerp(m_offset, Vector2.zero, m_lerpSpeed * Time.fixedDeltaTime);

		transform.rotation = transform.parent.rotation;

		transform.position = transform.parent.position - (Vector3)m_offset;

		if (transform.position.y < -8f)
		{
			Systems.Lobby.RespawnBall(transform.parent);
		}
	}
}
