/*
 * Drives a menu-scene orthographic camera that follows a mech sideways, sits at the ground height
 * found below it, and eases between framing targets set by callers. Each frame Update calls
 * UpdateCamera. UpdateCamera runs UpdateGameCamera to move the framing offset, size and follow
 * position, then UpdateScreenshake, and writes the sum of the three offsets to the transform.
 * SetCameraTarget records a start, a target and a per-second lerp rate that UpdateGameCamera uses,
 * while Shake stores an intensity that UpdateScreenshake decays. Awake sets a static instance that
 * Get and Interface expose.
 */
using UnityEngine;

public class CameraGameMenu : MonoBehaviour, ICameraGame
{
	static CameraGameMenu m_instance = null;
	public static CameraGameMenu Get { get { return m_instance; } }
	public static ICameraGame Interface { get { return m_instance; } }
	Transform ICameraGame.transform { get { return transform; } }
	[SerializeField]
	private MenuMech m_mech;
	[SerializeField]
	private float m_lerpSpeed = 1.0f;
	[SerializeField]
	private float m_minLerpSpeed = 20.0f;
	[SerializeField]
	private float m_followLerp = 1.0f;
	[SerializeField]
	private float m_followSpeedLerp = 1.0f;
	[SerializeField]
	private Vector2 m_parallaxScale = Vector2.one;	

	[Header("Screenshake global multipliers")]
	[SerializeField]
	private float m_shakeIntensityMult = 1.0f;
	[SerializeField]
	private float m_shakeFalloffMult = 1.0f;
	[SerializeField]
	private float m_shakeSpeed = 60.0f;
	// target flying to
	private Vector2 m_targetOffset = Vector2.zero;
	/// <summary>
	/// Negative until a target is set; Awake treats a non-positive size as no target and adopts the
	/// camera's current framing.
	/// </summary>
	private float m_targetSize = -1.0f;
	// current flying to
	private Vector2 m_offset = Vector2.zero;
	// vertical position
	private Vector2 m_position = Vector2.zero;
	// lerp state
	private Vector2 m_lerpStartPos = Vector2.zero;
	private float m_lerpStartSize = -1.0f;
	/// <summary>
	/// Progress from the lerp start to the target, raised by m_lerpDelta each second in
	/// UpdateGameCamera, so m_lerpDelta is one over the transition time.
	/// </summary>
	private float m_lerpRatio;
	private float m_lerpDelta;
	private float m_shakeIntensity;
	private float m_shakeFalloff = 1.0f;
	private float m_shakeDurationTimer;
	private Vector2 m_screenShakeOffset = Vector2.zero;
	private float m_followSpeedX;

	private Camera m_camera;
	/// <summary>
	/// The smoothing rates actually used; they match the serialized ones unless
	/// SetSmoothingOverride has replaced them.
	/// </summary>
	private float m_lerpSpeedFinal;
	private float m_minLerpSpeedFinal;

	/// <summary>
	/// Gap between where the camera base sits and where it would sit if fully caught up with the
	/// mech plus target offset.
	/// </summary>
	Vector2 m_toTarget = Vector2.zero;

	[System.Serializable]
	public class CameraPos
	{
		public Vector2 m_offset = Vector2.zero;
		public float m_size = 10.0f;
		public float m_lerpTime = 1.0f;
	}

	public Vector2 GetParallaxScale()
	{
		return m_parallaxScale;
	}

	public Vector2 GetTargetOffset()
	{
		return m_targetOffset;
	}

	public Vector2 GetCurrTargetOffset()
	{
		return m_offset;		
	}

	public Vector2 GetActualOffsetToTarget()
	{
		return m_toTarget;
	}

	public Camera GetCamera()
	{
		return m_camera;
	}

	public void Snap()
	{
		// Goes through UpdateCamera, so it has no effect while SystemPlayers reports not valid.
		UpdateCamera( true );
	}

	public void Shake( CameraShakeData shakeData )
	{
		Shake( shakeData.m_intensity, shakeData.m_duration, shakeData.m_falloff );
	}

	public void Shake( float intensity, float duration = 0.0f, float falloff = 0.15f )
	{		
		// Only a stronger shake replaces the current one. The falloff is stored divided by
		// intensity so decay takes the same time at any strength: intensity 2 with falloff 0.15
		// and multiplier 1 stores 0.075, and UpdateScreenshake then removes 1/0.075 ≈ 13.3 per
		// second, reaching 0 after 0.15 s.
		intensity *= m_shakeIntensityMult;
		if ( intensity > m_shakeIntensity )
		{		
			m_shakeDurationTimer = duration;
			m_shakeIntensity = intensity;
			m_shakeFalloff = m_shakeIntensity <= 0.0f ? 0.0f : falloff * m_shakeFalloffMult / m_shakeIntensity;
		}
	}

	public void SetCameraTarget( CameraPos cam )
	{
		SetCameraTarget( cam.m_offset, cam.m_size, cam.m_lerpTime );
	}

	public void SetCameraTarget( CameraPos cam, float lerpTimeOverride )
	{
		SetCameraTarget( cam.m_offset, cam.m_size, lerpTimeOverride );
	}

	public void SetCameraTarget( Vector2 position, float size, float lerpTime = 0.0f )
	{
		// Repeating the current target returns early, so calling this every frame does not restart
		// the transition.
		if ( position == m_targetOffset && size == m_targetSize )
			return;

		m_lerpStartPos = m_offset;
		m_lerpStartSize = m_camera.orthographicSize;
		m_targetOffset = position;
		m_targetSize = size;

		// A zero or negative time jumps straight to the target; otherwise 0.5 s, for example,
		// gives m_lerpDelta 2, so the ratio goes from 0 to 1 in half a second.
		if ( lerpTime <= 0.0f )
		{
			m_lerpRatio = 1.0f;
			m_lerpDelta = 1.0f;
			Snap();
		}
		else
		{
			m_lerpRatio = 0.0f;
			m_lerpDelta = 1.0f / lerpTime;
		}
	}

	public void SetSmoothingOverride( float lerpSpeed, float minLerpSpeed )
	{
		m_lerpSpeedFinal = lerpSpeed;
		m_minLerpSpeedFinal = minLerpSpeed;
	}

	public void ResetSmoothingOverride()
	{
		m_lerpSpeedFinal = m_lerpSpeed;
		m_minLerpSpeedFinal = m_minLerpSpeed;
	}

	public void Awake() 
	{
		// A second instance logs an error but still takes over the static reference.
		if ( m_instance != null )
			Debug.LogError( "Multiple Instances of " + name );
		m_instance = this;
		m_camera = GetComponent<Camera>();
		ResetSmoothingOverride();

		// With no target configured, the current position and size become both start and target,
		// so the camera holds still until SetCameraTarget is called.
		if ( m_targetOffset == Vector2.zero || m_targetSize <= 0 )
		{
			m_targetOffset = transform.position;
			m_targetSize = m_camera.orthographicSize;
			m_lerpStartPos = transform.position;
			m_lerpStartSize = m_camera.orthographicSize;
			m_lerpRatio = 1.0f;
		}
	}

	public void Start()
	{
		UpdateCamera( true );
	}

	void Update()
	{
		UpdateCamera( false );
	}

	void UpdateCamera( bool snap )
	{		
		if ( !Singleton<SystemPlayers>.GetValid() )
			return;
		if ( m_camera == null )
			m_camera = GetComponent<Camera>();

		UpdateGameCamera( snap );
		UpdateScreenshake( snap );
		// Only x and y are driven; z keeps its existing value.
		transform.position = ( m_position + m_offset + m_screenShakeOffset ).WithZ(transform.position.z);		
	}

	void UpdateGameCamera( bool snap )
	{
		float vPosition = 10.0f;
		// Ground height under the mech comes from a 100-unit downward ray against the Environment
		// layer; with no hit it falls back to 10.
		RaycastHit2D info = Physics2D.Raycast( m_mech.transform.position, Vector2.down, 100.0f, Constants.GetLayerMask( eLayers.Environment ) );
		if ( info.collider != null )
		{
			vPosition = info.point.y;
		}

		if ( snap )
		{
			// Snapping copies every value straight to its goal, the follow speed included, so no
			// easing is left over.
			m_offset = m_targetOffset;
			m_position = new Vector2( m_mech.transform.position.x, vPosition );
			m_camera.orthographicSize = m_targetSize;
			m_followSpeedX = m_mech.GetVelocity().x;
			return;
		}

		m_lerpRatio += m_lerpDelta * Time.deltaTime;

		Vector2 posLerped = Vector2.Lerp( m_lerpStartPos, m_targetOffset, Utils.EaseCubic( m_lerpRatio ) );
		float sizeLerped = Mathf.Lerp( m_lerpStartSize, m_targetSize, Utils.EaseCubic(m_lerpRatio) );

		// The top and bottom edges are eased rather than the centre and size. Each edge first
		// moves at least m_minLerpSpeedFinal × size per second, then closes a further fraction of
		// the gap. Size and centre are rebuilt from the edges: a top of 15 and a bottom of −5 give
		// size 10 and offset y 5.
		Vector2 posTop = posLerped + new Vector2( 0.0f, sizeLerped );
		Vector2 posBot = posLerped - new Vector2( 0.0f, sizeLerped );
		Vector2 currTop = m_offset + new Vector2( 0.0f, m_camera.orthographicSize );
		Vector2 currBot = m_offset - new Vector2( 0.0f, m_camera.orthographicSize );

		currTop = Vector2.MoveTowards( currTop, posTop, m_minLerpSpeedFinal * m_targetSize * Time.deltaTime );
		currBot = Vector2.MoveTowards( currBot, posBot, m_minLerpSpeedFinal * m_targetSize * Time.deltaTime );
		currTop = Vector2.Lerp( currTop, posTop, m_lerpSpeedFinal * m_targetSize * Time.deltaTime );
		currBot = Vector2.Lerp( currBot, posBot, m_lerpSpeedFinal * m_targetSize * Time.deltaTime );
		m_camera.orthographicSize = ( currTop.y - currBot.y ) * 0.5f;
		m_offset = ( currTop + currBot ) * 0.5f;		

		// Follow x eases toward the mech, and a 0.05-per-second step keeps it converging when the
		// lerp step is tiny. The smoothed mech velocity is then added, carrying the camera along
		// with the mech's motion.
		m_position.x = Mathf.Lerp(m_position.x, m_mech.transform.position.x, m_followLerp*Time.deltaTime);
		m_position.x = Mathf.MoveTowards( m_position.x, m_mech.transform.position.x, 0.05f * Time.deltaTime);
		m_position.y = vPosition;

		m_followSpeedX = Mathf.Lerp(m_followSpeedX, m_mech.GetVelocity().x, m_followSpeedLerp * Time.deltaTime);
		m_followSpeedX = Mathf.MoveTowards(m_followSpeedX, m_mech.GetVelocity().x, 0.05f * Time.deltaTime);
		m_position.x += m_followSpeedX*Time.deltaTime;

		Vector2 targetPosition = new Vector2(m_mech.transform.position.x, vPosition) + m_targetOffset;
		m_toTarget = (m_offset + m_position) - targetPosition;
	}

	void UpdateScreenshake( bool snap )
	{
		m_screenShakeOffset = Vector2.zero;
		if ( !snap && m_shakeIntensity > 0.0f )
		{
			// Each axis is 4 × intensity × sine clamped to ±intensity, so it spends most of its
			// time pinned at the extremes; y runs at twice the frequency of x.
			m_screenShakeOffset = 
				new Vector2(
					Mathf.Clamp( 4 * m_shakeIntensity * Mathf.Sin( m_shakeSpeed * Time.time ), -m_shakeIntensity, m_shakeIntensity ),
					Mathf.Clamp( 4 * m_shakeIntensity * Mathf.Sin( 2*m_shakeSpeed * Time.time ), -m_shakeIntensity, m_shakeIntensity )
				);
			// Intensity holds while the duration timer runs. On the frame the timer expires, the
			// time past zero is charged against intensity, and after that intensity falls by
			// deltaTime/m_shakeFalloff each frame. A falloff of zero ends the shake at once, and
			// once intensity reaches zero or below, the check above stops the shake.
			if ( m_shakeDurationTimer > 0.0f )
			{
				m_shakeDurationTimer -= Time.deltaTime;			
				if ( m_shakeDurationTimer <= 0.0f )
				{
					if ( m_shakeFalloff > 0.0f )
						m_shakeIntensity -= -m_shakeDurationTimer / m_shakeFalloff;
					else
						m_shakeIntensity = 0.0f;
				}
			}

			else if ( m_shakeFalloff > 0.0f )
			{
				m_shakeIntensity -= Time.deltaTime / m_shakeFalloff;
			}
			else
				m_shakeIntensity = 0.0f;
		}
	}
}
