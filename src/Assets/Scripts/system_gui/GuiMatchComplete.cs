/*
 * Shows the end-of-match screen. Show adds the prefab and stores the replay flag and callback.
 * Start waits m_waitBeforeAnimsStart unless coming from a replay, then plays the end sound, fills
 * in scores and forfeit markers, and shows the container for the winner or a draw. After that it
 * waits for m_totalTime and for the commentator to finish before invoking the callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GuiMatchComplete : GuiStackItem
{
    [SerializeField] private Text m_textScoreL;
    [SerializeField] private Text m_textScoreR;
    

	[SerializeField] private GameObject m_forfeightL;
	[SerializeField] private GameObject m_forfeightR;

	[SerializeField] private GameObject m_containerMain;
    [SerializeField] private GameObject m_containerWinL;
    [SerializeField] private GameObject m_containerWinR;
    [SerializeField] private GameObject m_containerDraw;
	/// <summary>
	/// Measured by m_timer from this item's first frames, so it includes the pre-animation wait.
	/// </summary>
	[SerializeField] private float m_totalTime = 5.0f;
	[SerializeField] private float m_waitBeforeAnimsStart = 2.55f;

	[SerializeField] private Color m_forfeightColorL = Color.white;
	[SerializeField] private Color m_forfeightColorR = Color.white;

	private System.Action m_onFinish;
    private float m_timer;
    private bool m_wasInReplay;

    public static GuiMatchComplete Show(bool wasInReplay, System.Action onFinish = null)
	{
        GuiMatchComplete gui = Systems.Gui.Add("GuiMatchComplete") as GuiMatchComplete;
		gui.Initialise(wasInReplay, onFinish);
		return gui;
	}

	void Initialise(bool wasInReplay, System.Action onFinish)
	{
		m_onFinish = onFinish;
        m_wasInReplay = wasInReplay;
	}


	IEnumerator Start()
	{

        m_containerMain.SetActive( false );
        m_containerWinL.SetActive( false );
        m_containerWinR.SetActive( false );
        m_containerDraw.SetActive( false );

        // Coming from a replay skips the initial 2.55 s wait, but the total-time wait below still
        // applies.
        if ( !m_wasInReplay )
        { 
            yield return new WaitForSeconds(m_waitBeforeAnimsStart);
        }

        SystemAudio.Play("SoundEndMatch");

		// Set alternative texts and scores
		int winningTeam = Systems.Match.GetWinningTeam();
		SystemMatch.eResult result = Systems.Match.GetResult(); 

		m_textScoreL.text = Systems.Match.GetGoals()[0].ToString();
		m_textScoreR.text = Systems.Match.GetGoals()[1].ToString();
        
		m_forfeightL.SetActive( Systems.Match.GetResult() == SystemMatch.eResult.TeamAForfeit);
		m_forfeightR.SetActive( Systems.Match.GetResult() == SystemMatch.eResult.TeamBForfeit);

		// The forfeiting side's score text is recoloured, alongside its forfeit marker.
		if(Systems.Match.GetResult() == SystemMatch.eResult.TeamAForfeit)
        {
			m_textScoreL.color = m_forfeightColorL;
        }
		if (Systems.Match.GetResult() == SystemMatch.eResult.TeamBForfeit)
		{
			m_textScoreR.color = m_forfeightColorR;
        }

		m_containerMain.SetActive(true);

		// The draw container starts as the winner. Team 0 swaps it with the left win container and
		// team 1 with the right one, so any other winning-team value shows the draw.
		GameObject winningObj = m_containerDraw;
		GameObject nonWinning1 = m_containerWinL;
		GameObject nonWinning2 = m_containerWinR;
        
        if(Systems.Match.GetWinningTeam() == 0)
        {
			Utils.Swap(ref winningObj, ref nonWinning1);
        }
		else if (Systems.Match.GetWinningTeam() == 1)
		{
			Utils.Swap(ref winningObj, ref nonWinning2);
		}

		winningObj.SetActive(true);
		nonWinning1.SetActive(false);
		nonWinning2.SetActive(false);
        
		// Wait for anims to finish
		yield return new WaitWhile(() => m_timer < m_totalTime);
        yield return new WaitWhile(() => Systems.Commentator.GetIsPlaying());
        
		if(m_onFinish != null)
        {
			m_onFinish();
        }
	}

	private void Update()
	{
        m_timer += Time.deltaTime;
	}

}
