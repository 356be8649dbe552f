/*
 * Plays the goal-scored sequence as a GUI stack item. Show adds the "GuiGoal" prefab through
 * Systems.Gui and stores the scoring team, mech, own-goal flag and finish callback, all of which
 * the Start coroutine reads. Show calls Initialise in the same frame as the instantiation, so it
 * runs before Start's first step. Start pauses the game, spawns goal particles (skipped for own
 * goals) and speed lines mirrored for team 1, shakes the camera and shows the banner. It then
 * unpauses, fades in a quad, reveals the tally and runs the finish callback only after its final
 * wait.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using PowerTools;
using UnityEngine.UI;

public class GuiGoal : GuiStackItem
{
	[SerializeField] private AnimationClip m_animTallyNumber;

    [Header("Prefabs")]
    [SerializeField] private GameObject m_prefabSpeedLines;
    [SerializeField] private GameObject m_prefabGoalParticle;
    /// <summary>
    /// Tilt passed when spawning the speed lines; its Z angle is negated for team 1.
    /// </summary>
    [SerializeField] private float m_angle = 6.4f;

    [Header("Children")]
    [SerializeField] private Image m_quad;
    [SerializeField] private GameObject m_containerScore;
    [SerializeField] private GameObject m_containerBars;
    [SerializeField] private GuiTransitionLerpTo m_barTop;
    [SerializeField] private GuiTransitionLerpTo m_barBottom;
    [SerializeField] private GameObject m_containerTally;
    [SerializeField] private Text m_textScore;
    [SerializeField] private Text m_textTallyLeft;
    [SerializeField] private Text m_textTallyRight;

    private System.Action m_onFinish;
    private int m_scoringTeam;
	private int m_scoringMech;
    private bool m_ownGoal;

    public static GuiGoal Show(int scoringTeam, int scoringMech, bool ownGoal, System.Action onFinish = null)
	{
        GuiGoal gui = Systems.Gui.Add("GuiGoal") as GuiGoal;
		gui.Initialise(scoringTeam, scoringMech, ownGoal, onFinish);
		return gui;
	}


	void Initialise(int scoringTeam, int scoringMech, bool ownGoal, System.Action onFinish)
	{
		m_onFinish = onFinish;
		m_scoringTeam = scoringTeam;
		m_scoringMech = scoringMech;
        m_ownGoal = ownGoal;
	}


	/// <summary>
	/// The waits add up to about 3.55 s before m_onFinish runs: 0.30 + 0.98 + 0.13 + 0.37 + 0.57 +
	/// 1.2.
	/// </summary>
	IEnumerator Start()
	{
		base.Start();

		// Hide all child components
		m_quad.gameObject.SetActive(false);
        m_containerTally.SetActive(false);
		m_containerScore.SetActive(false);

		// Turning the container off and then on makes its children go through disable and enable
		// again before the bar positions are set for the scoring team.
		m_containerBars.SetActive(false);
		m_containerBars.SetActive(true);
		m_barTop.SetPosition(m_scoringTeam);
        m_barBottom.SetPosition(m_scoringTeam);

        CameraGame.Get.OnGoal(m_scoringTeam, m_scoringMech);

        GameObject goalParticle = null;
        // Own goals get no particle, so goalParticle stays null and the later Stop call is
        // skipped.
        if (!m_ownGoal)
        {
            goalParticle = ExtentionsMethodsPool.Spawn(m_prefabGoalParticle);

            // White counts as "no override", so the prefab's own start colour is kept.
            if (Systems.Match.GetArena().m_goalParticleColor != Color.white)
            {
                var particle = goalParticle.GetComponent<ParticleSystem>();
                ParticleSystem.MainModule main = particle.main;
                main.startColor = Systems.Match.GetArena().m_goalParticleColor;
            }

            // The goal-particle offset is mirrored on X by team: +11.5 for team 0 and -11.5 for
            // team 1. Team 1 is also rotated, and its Z scale is negated so the effect faces the
            // other way.
            if (m_scoringTeam == 0)
            {
                goalParticle.transform.position = SystemGame.GetGoals()[m_scoringTeam].transform.position
                    + new Vector3(11.5f, -4.4f, 0.0f);
            }
            else
            {
                goalParticle.transform.position = SystemGame.GetGoals()[m_scoringTeam].transform.position
                    + new Vector3(-11.5f, -4.4f, 0.0f);

                goalParticle.transform.eulerAngles = new Vector3(-134.0f, 90.0f, -90.0f);
                goalParticle.transform.localScale = goalParticle.transform.localScale.WithZ(-goalParticle.transform.localScale.z);
            }
        }

        GameObject speedLines = ExtentionsMethodsPool.Spawn(m_prefabSpeedLines, CameraGame.Get.transform.position, m_angle);
        // Negating the Z euler angle mirrors the tilt, so 6.4 for team 0 becomes -6.4 for team 1.
        if (m_scoringTeam == 1)
        {
            speedLines.transform.eulerAngles = new Vector3(0.0f, 0.0f, -speedLines.transform.eulerAngles.z);
        }

        // A null clip leaves the speed lines playing whatever their prefab plays by default.
        AnimationClip speedLinesAnim = m_ownGoal ? Constants.Get.m_goalSpeedLinesOwnGoal : Systems.Match.GetArena().m_goalSpeedLinesAnim;
        if (speedLinesAnim != null)
        {
            speedLines.GetComponentInChildren<SpriteAnim>().Play(speedLinesAnim);
        }

        // Change the cam layer
        int originalCamLayer = CameraGame.Get.gameObject.layer;
        // The camera's original layer is stored just above and restored only after the banner is
        // hidden.
        CameraGame.Get.gameObject.layer = 11;

        // The game stays paused until UnPauseGame, after the banner wait.
        Systems.Time.PauseGame();

		StartCoroutine(CoroutineShakeCam());

        Systems.Main.MusicCrossfadeUp();

        yield return new WaitForSeconds(0.30f);

        // An own goal shows "ERROR!" instead of "SCORE!", and its banner is mirrored for team 1 in
        // the same way as the speed lines.
        m_textScore.text = m_ownGoal ? "ERROR!" : "SCORE!";
        m_containerScore.SetActive( true );
        if(m_scoringTeam == 1)
        {
            m_containerScore.transform.eulerAngles = new Vector3(0.0f, 0.0f, -m_containerScore.transform.eulerAngles.z);
        }

        // About 0.98 s of banner before the speed lines are destroyed and the bars close.
        yield return new WaitForSeconds(1.18f / 1.2f);

        if (speedLines != null)
        {
            Destroy(speedLines);
        }

        if (goalParticle != null)
        {
            // Stop halts emission, but it does not clear particles already alive.
            goalParticle.GetComponent<ParticleSystem>().Stop();
        }

        m_containerScore.SetActive( false );

        // Close up anim
        m_barTop.StartTransition(2);
        m_barBottom.StartTransition(2);

        Systems.Time.UnPauseGame();

        // Change cam layer back
        CameraGame.Get.gameObject.layer = originalCamLayer;

        CameraGame.Get.SetSlowZoomCam(m_scoringMech);

        if (Systems.Match.GetArena().m_goalQuadColor != Color.white)
        {
            m_quad.color = Systems.Match.GetArena().m_goalQuadColor;
        }
        // The fade and the following wait share the same 0.133 s, so the tally appears once the
        // quad reaches its full alpha.
        StartCoroutine(CoroutineFadeQuad(0.15f / 1.125f));

        yield return new WaitForSeconds(0.15f / 1.125f);

        Text scoringText = m_scoringTeam == 0 ? m_textTallyLeft : m_textTallyRight;
        Text nonScoringText = m_scoringTeam == 0 ? m_textTallyRight : m_textTallyLeft;
        // The goal count already includes this goal, so the scoring side first shows one less. For
        // example, with goals [2,1] and team 0 scoring, the tally reads 1 against 1.
        scoringText.text = (Systems.Match.GetGoals()[m_scoringTeam] - 1).ToString();
        nonScoringText.text = Systems.Match.GetGoals()[m_scoringTeam == 0 ? 1 : 0].ToString();
        m_containerTally.SetActive(true);

        yield return new WaitForSeconds(1.1f / 3.0f);

        scoringText.GetComponent<SpriteAnim>().Play(m_animTallyNumber);

		yield return new WaitForSeconds(1.7f / 3.0f);

        yield return new WaitForSeconds(1.2f);

        if(m_onFinish != null)
		{
			m_onFinish();
		}
	}

	/// <summary>
	/// Applies a one-off Shake, then sets a Perlin-driven offset each frame for 1.25 s, with each
	/// axis scaled to about ±0.2. The offset is zeroed when the time runs out.
	/// </summary>
	private IEnumerator CoroutineShakeCam()
	{
		// Target
		CameraGame.Get.Shake(4.00f, 0.10f, 0.25f);

		float shakeSpeed = 7.5f;
		float shakeIntensity = 0.20f;

		float time  = 1.25f;
		while (time > 0.0f)
		{
			// shake time
			CameraGame.Get.SetExternalOffset(new Vector2(GetShakePosition(0f, shakeSpeed) * shakeIntensity, GetShakePosition(5f, shakeSpeed) * shakeIntensity));

			// next frame please and decrement the time
			time = time - Time.deltaTime;
			yield return null;
		}

		CameraGame.Get.SetExternalOffset(Vector2.zero);
	}

	/// <summary>
	/// PerlinNoise returns roughly 0..1, which is mapped to roughly -1..1; for example, 0.75
	/// becomes 0.5. The offsets 0 and 5 sample different rows, so X and Y move independently.
	/// </summary>
	private static float GetShakePosition(float offset, float speed)
	{
		return 2.0f * (Mathf.PerlinNoise(Time.time * speed, offset) - 0.5f);
	}

	/// <summary>
	/// Eases the quad's alpha from 0 up to whatever alpha it had on entry. The final assignment
	/// sets that exact value, even when time is 0 or less and the loop never runs.
	/// </summary>
	private IEnumerator CoroutineFadeQuad(float time)
	{
		m_quad.gameObject.SetActive(true);

		float maxAlpha = m_quad.color.a;
		
		float timer = 0.0f;
		while(timer < time)
		{
			timer = timer + Time.deltaTime;
			m_quad.color = m_quad.color.WithAlpha(Mathf.Lerp(0.0f, maxAlpha, Utils.EaseCubic(timer / time)));
			yield return null;
		}
		m_quad.color = m_quad.color.WithAlpha(maxAlpha);
	}

	/// <summary>
	/// Writes the full goal count, including the new goal, into the scoring team's tally text.
	/// </summary>
	private void AnimUpdateScoreText()
	{
		if(m_scoringTeam == 0)
		{
			m_textTallyLeft.text = Systems.Match.GetGoals()[m_scoringTeam].ToString();
		}
		else
		{
            m_textTallyRight.text = Systems.Match.GetGoals()[m_scoringTeam].ToString();
        }
	}
}
