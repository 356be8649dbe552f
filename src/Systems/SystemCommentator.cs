/*
 * Plays two-commentator audio commentary for a match from inspector-configured comment types and
 * audio cues. Game code calls the public AddCommentToQueue with an event type; it applies chance
 * rolls, picks a commentator and team focus weighted by how many clips each cue holds, and then
 * plays the comment at once, queues it by priority, or drops it. Update runs only on the network
 * owner: it detects missed shots, possession changes and idle time, plays the next queued comment
 * when the current one ends, and expires stale entries. Played clips are mirrored to other clients
 * through RpcPlay, and a played clip may trigger a reply from the other commentator.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// m_commentData is indexed by the integer value of eCommentType, so inspector entries must follow
/// the enum order. Both chances are compared against Random.value, so 1 always passes.
/// </summary>
[System.Serializable]
public class CommentData {
	
	public string m_name = string.Empty;
	public Comment.eCommentType m_type = Comment.eCommentType.General;
	public Comment.eCommentPriority m_priority = Comment.eCommentPriority.Dismiss;
	public float m_chanceToPlay = 1.0f;
	public float m_chanceOfReply = 1.0f;
	
}

public class Comment {
	
	public enum eCommentType {
		Null		=	0,
		General		=	1,
		GameIntro	=	2,
		GameStart	=	3,
		GameEnd		=	4,
		ReplyAgree	=	5,
		ReplyDisagree	=	6,
		ReplyMisc	=	7,
		Shooting	=	8,
		Score		=	9,
	  GainPossession =  10,
	  LosePossession = 11,
	  Replay =  12,
		ShotMissed	=	13,
		Dunk		=	14,
		OwnGoal		=	15,
		DrawGame	=	16,
	  Invade		=	17,
	  Squish		=	18,
		/// <summary>
		/// Count is not a comment type; it sizes m_commentCounts and bounds the loops over types,
		/// so m_commentData needs at least this many entries.
		/// </summary>
		Count		=  19
	};
	
	public enum eCommentPriority {
		InstantOnly	=	0,
		Dismiss		=	1,
		Wait		=	2,
		GivePriority	=	3,
		Interrupt	=	4
	};
	
	public enum eCommentator {
		PlayByPlay	=	0,
		Colour		=	1
	};

	/// <summary>
	/// Indexed by eCommentator and joined with the team focus number to form cue name tags, such as
	/// pbp0 for play-by-play with both teams or col2 for colour on Team2.
	/// </summary>
	public static string[] CommentatorNames = new string[] {"pbp", "col"};
	
	public enum eCommentTeamFocus {
		Both		=	0,
		Team1		=	1,
		Team2		=	2
	};
	
	////////////
	//Fields////
	////////////

	public eCommentTeamFocus TeamFocus;
	public eCommentator Commentator;

	public CommentData Data;
	public float TimeLeft = SystemCommentator.m_maxQueueWaitTime;
	
	public Comment() {}
 
	
	public Comment(CommentData commentData) {
		Data = commentData;
	}
	
	public Comment(CommentData commentData, eCommentator commentator) {
		Data = commentData;
		Commentator = commentator;
	}
	
	public Comment(CommentData commentData, eCommentator commentator, eCommentTeamFocus teamFocus) {
		Data = commentData;
		Commentator = commentator;
		TeamFocus = teamFocus;
	}
	
	public eCommentType CommentType {
		get {return Data.m_type;}
	}
	
	public bool Expired()
	{
		
		  return TimeLeft < 0.0f;
	}
	
	public void Update() {
		  TimeLeft -= Time.deltaTime;
	}
	
	public bool VerifyAudioCue(string name) {
	  // A cue matches when its name contains both the comment's m_name and the commentator tag
	  // followed by the team digit; the test is by substring, not exact equality.
	  return (name.Contains(Data.m_name) && name.Contains(CommentatorNames[(int)Commentator] + (int)TeamFocus));
	}
	
	/**
	  * Used by the sort method in the SystemCommentator queue
	  */
	public eCommentPriority GetPriority() {
		return Data.m_priority;
	}
}

public class SystemCommentator : Singleton<SystemCommentator> {
	
	public enum eIdleCommentaryState
	{
		None,
		General,
		Replay
	};
	
	/**
	  * Class for tracking the number of comments in the list
	  */
	private class CommentCount {
		
		/// <summary>
		/// Clip counts per team focus, indexed 0 Both, 1 Team1, 2 Team2; they act as weights when
		/// choosing who speaks.
		/// </summary>
		public int[] m_pbpCount = new int[3];
		public int[] m_colCount = new int[3];
		
		public CommentCount() {}
	}

	/// <summary>
	/// Comment data. An instance and appropriate values for each different type of comment should be created in the inspector
	/// </summary>
	[SerializeField]
	private CommentData[] m_commentData;

	/// <summary>
	/// All audio cues. An instance must be created for each audio clip set in the inspector, in the same order as in the editor
	/// </summary>
	[SerializeField]
	private List<GameObject> m_audioCues = new List<GameObject>();

	public static float m_maxQueueWaitTime = 15.0f;
	
  private float m_timeSincePossessionComment;
	private float m_timeSinceShotTaken;
	private bool m_shotTaken = false;
	private eIdleCommentaryState m_idleCommentaryState = eIdleCommentaryState.None;
	private AudioSource m_playing;
	private float m_timeTillIdleComment;
	[SerializeField] private float m_PossessionCommentCooldown = 5.0f;
	[SerializeField] private float m_TimeToDeclareShotMiss = 3.5f;
	[SerializeField] private float m_initialIdleTime = 10.0f;
	[SerializeField] private float m_minIdleTime = 10.0f;
	[SerializeField] private float m_maxIdleTime = 20.0f;
	[SerializeField] private float m_minInitialReplayTime = 0.25f;
	[SerializeField] private float m_maxInitialReplayTime = 2.0f;
	
	//Number of comments per category fof play by play and color commentators
	private CommentCount[] m_commentCounts;
	private List<Comment> m_commentQueue = new List<Comment>();
	
	private PhotonView m_net;
	
	public bool GetIsPlaying() {
		if(m_playing != null) {
			return m_playing.isPlaying && SystemAudio.GetVolume(AudioCue.eAudioType.Dialog) > 0.0f;
		}
		return false;
	}
	
	public void SetIdleCommentaryState(eIdleCommentaryState newState) {
		// Entering Replay from another state shortens the idle countdown to a short random delay;
		// setting Replay again while already in it keeps the current timer.
		if(m_idleCommentaryState != newState && newState == eIdleCommentaryState.Replay) {
			m_timeTillIdleComment = UnityEngine.Random.Range(m_minInitialReplayTime, m_maxInitialReplayTime);
		}
		m_idleCommentaryState = newState;
	}

	public void AddCommentToQueue(Comment.eCommentType commentType, Comment.eCommentTeamFocus teamFocus = Comment.eCommentTeamFocus.Both) {
		//Cancel comments based on chance
		Comment.eCommentator commentator = Comment.eCommentator.PlayByPlay;
		switch(commentType) {
			case Comment.eCommentType.Shooting: 
				// The shot is flagged before the chance roll, so miss detection in Update runs
				// even when this comment is dropped.
				m_shotTaken = true;
				if(UnityEngine.Random.value > m_commentData[(int)commentType].m_chanceToPlay) {
					return;
				}
				break;
			case Comment.eCommentType.Score: 
				// A goal ends the pending shot, so no miss is declared, and restarts the
				// possession cooldown.
				m_timeSinceShotTaken = 0;
				m_shotTaken = false;
				m_timeSincePossessionComment = 0;
				break;
			case Comment.eCommentType.GameEnd:
				break;
			case Comment.eCommentType.GainPossession: 
			case Comment.eCommentType.LosePossession: 
      case Comment.eCommentType.Invade:
      case Comment.eCommentType.Squish:
				if(UnityEngine.Random.value > m_commentData[(int)commentType].m_chanceToPlay) {
					return;
				}
				break;
			case Comment.eCommentType.DrawGame:
				// Weighs a draw line against a game-end line by their Both-focus clip counts. With
				// 2 draw clips and 6 game-end clips, the roll is in 0 to 8 and anything above 2
				// switches to GameEnd, about three times in four.
				float drawCount = m_commentCounts[(int)commentType].m_pbpCount[0] + m_commentCounts[(int)commentType].m_colCount[0];
				float gameEndCount = m_commentCounts[(int)Comment.eCommentType.GameEnd].m_pbpCount[0] + m_commentCounts[(int) Comment.eCommentType.GameEnd].m_colCount[0];
				float random = UnityEngine.Random.Range(0,drawCount+gameEndCount);
				if(random > drawCount) {
					commentType = Comment.eCommentType.GameEnd;
				}
				break;
			default:break;
		}
		ChooseRandomCommentatorAndTeam(commentType, ref commentator, ref teamFocus);
		AddCommentToQueue(commentType, commentator, teamFocus);
	}
	
	private void Awake()
	{
		SetSingleton();
		
		// With the default values the first idle comment comes after 20 to 30 seconds.
		m_timeTillIdleComment = m_initialIdleTime + UnityEngine.Random.Range(m_minIdleTime, m_maxIdleTime);
		m_net = GetComponent<PhotonView>();
		InitialiseCommentCounts();
	}
	
	private void Update() {
		
		//Do not auto-play comments on not owner
		if(!Systems.Net.IsOwner)
		{
			return;
		}
		
		// Idle time counts down only while nothing is playing and a player is in a mech.
		if (!m_playing && Systems.Game.GetAnyPlayerInMech()) { m_timeTillIdleComment -= Time.deltaTime; }
		if(m_playing != null) {
			if(!m_playing.isPlaying) {
				m_playing = null;
			}
		}
		
		m_timeSincePossessionComment += Time.deltaTime;
		
		if(m_shotTaken) {
			m_timeSinceShotTaken += Time.deltaTime;
			// A shot is declared missed after m_TimeToDeclareShotMiss seconds without a Score, or
			// as soon as the game reports the ball missed; the flags reset whether or not
			// ShotMissed passes its chance roll.
			if((m_timeSinceShotTaken > m_TimeToDeclareShotMiss || Systems.Game.GetBallMissedNet())) {
				if(UnityEngine.Random.value <= m_commentData[(int)Comment.eCommentType.ShotMissed].m_chanceToPlay)
					AddCommentToQueue(Comment.eCommentType.ShotMissed, Comment.eCommentTeamFocus.Both);
				m_timeSincePossessionComment = 0;
				m_shotTaken = false;
				m_timeSinceShotTaken = 0;
			}
		} else if(m_timeSincePossessionComment > m_PossessionCommentCooldown) {
			// Possession is checked only while no shot is pending and the cooldown has run out;
			// mech 0 maps to Team1 and mech 1 to Team2.
			EvaluateMechBallPossession(SystemGame.GetMech(0), Comment.eCommentTeamFocus.Team1);
			EvaluateMechBallPossession(SystemGame.GetMech(1), Comment.eCommentTeamFocus.Team2);
		}	
		if(m_playing == null) {
			if(m_commentQueue.Count > 0) {
				Comment comment = m_commentQueue[0];
				m_commentQueue.Remove(comment);
				PlayClip(comment);
			} else if(m_timeTillIdleComment < 0.0f) {
				
				//Set this to a silly number to prevent it comment twice on state change
				m_timeTillIdleComment = float.MaxValue;
				
				// In the None state nothing is queued, and the timer stays at float.MaxValue until
				// PlayClip or a switch to Replay resets it.
				switch(m_idleCommentaryState) {
				case eIdleCommentaryState.General:
					AddCommentToQueue(Comment.eCommentType.General, Comment.eCommentTeamFocus.Both);
					break;
				case eIdleCommentaryState.Replay:
					AddCommentToQueue(Comment.eCommentType.Replay, Comment.eCommentTeamFocus.Both);
					break;
				}
			}
		}
		
		if(m_commentQueue.Count > 0) {
			foreach(Comment comment in m_commentQueue) {
				comment.Update();
			}
			// Comments that waited past their TimeLeft, 15 seconds by default, are dropped
			// unplayed.
			m_commentQueue.RemoveAll(comment => comment.Expired());
		}
	}
	
	private void InitialiseCommentCounts() {
		if(m_commentCounts != null) {
			return;
		}
		
		m_commentCounts = new CommentCount[(int)Comment.eCommentType.Count];
		for(int c = 0; c < (int)Comment.eCommentType.Count; c++) {
			m_commentCounts[c] = new CommentCount();
			//Play by Play
			for(int i = 0; i < 3; i++) {
				Comment comment = new Comment(m_commentData[c], Comment.eCommentator.PlayByPlay, (Comment.eCommentTeamFocus)i);
				// Takes the first matching cue; a missing cue gives a count of 0, so that
				// commentator and focus can win the weighted choice only on a roll of exactly 0.
				GameObject audioCue = m_audioCues.Find(item => comment.VerifyAudioCue(item.name));
				if(audioCue != null) {
					m_commentCounts[c].m_pbpCount[i] = audioCue.GetComponent<AudioCue>().GetClipCount();
				} else {
					m_commentCounts[c].m_pbpCount[i] = 0;
				}
			}
			//Colour
			for(int i = 0; i < 3; i++) {
				Comment comment = new Comment(m_commentData[c], Comment.eCommentator.Colour, (Comment.eCommentTeamFocus)i);
				GameObject audioCue = m_audioCues.Find(item => comment.VerifyAudioCue(item.name));
				if(audioCue != null) {
					m_commentCounts[c].m_colCount[i] = audioCue.GetComponent<AudioCue>().GetClipCount();
				} else {
					m_commentCounts[c].m_colCount[i] = 0;
				}
			}
		}
	}
	
	private void ChooseRandomCommentatorAndTeam(Comment.eCommentType type, ref Comment.eCommentator commentator, ref Comment.eCommentTeamFocus teamId) {
		
		InitialiseCommentCounts();
		
		CommentCount count = m_commentCounts[(int)type];
		float total = 0;
		// Only the Both-focus counts are weighed: with 3 play-by-play and 1 colour clip, a roll in
		// 0 to 4 at or below 3 picks play-by-play, three times in four. If both counts are 0 the
		// roll is 0 and play-by-play is chosen.
		if(teamId == Comment.eCommentTeamFocus.Both) {
			total = count.m_pbpCount[0] + count.m_colCount[0];
			if(UnityEngine.Random.Range(0.0f, total) <= count.m_pbpCount[0]) {
				commentator = Comment.eCommentator.PlayByPlay;
			} else {
				commentator = Comment.eCommentator.Colour;
			}
		} else {
			// The Both-focus clips and this team's clips form four consecutive ranges, and landing
			// in a Both range rewrites teamId to Both. For counts 2, 1, 0, 3 the total is 6: a
			// roll of 2.5 picks colour Both, and a roll of 4 picks colour for the team.
			total = count.m_pbpCount[0] + count.m_colCount[0] + count.m_pbpCount[(int)teamId] + count.m_colCount[(int)teamId];
			float random = UnityEngine.Random.Range(0.0f, total);
			
			float check = count.m_pbpCount[0];
			if(random <= check) {
				commentator = Comment.eCommentator.PlayByPlay;
				teamId = Comment.eCommentTeamFocus.Both;
				return;
			}
			
			check += count.m_colCount[0];
			if(random <= check) {
				commentator = Comment.eCommentator.Colour;
				teamId = Comment.eCommentTeamFocus.Both;
				return;
			}
			
			check += count.m_pbpCount[(int)teamId];
			if(random <= check) {
				commentator = Comment.eCommentator.PlayByPlay;
				return;
			}
			
			check += count.m_colCount[(int)teamId];
			if(random <= check) {
				commentator = Comment.eCommentator.Colour;
				return;
			}
		}
	}
	
	private AudioCue GetAudioCue(Comment comment) {
		AudioCue audioCue = null;
		// Keeps the last matching cue, whereas InitialiseCommentCounts takes the first; the two
		// agree when only one cue matches a comment.
		foreach(GameObject gameObject in m_audioCues) {
			if(comment.VerifyAudioCue(gameObject.name)) {
				audioCue = gameObject.GetComponent<AudioCue>();
			}
		}
		return audioCue;
	}
	
	private void PlayClip(Comment comment) {
		
		//Do not auto-play comments on not owner; wait for the RPC
		if(!Systems.Net.IsOwner)
		{
			return;
		}
		
		AudioCue cue = GetAudioCue(comment);
		if(cue != null && cue.m_sounds.Count > 0) {
			AudioClip clip = cue.GetClip().m_sound;
			m_playing = SystemAudio.Play(clip);
			// Other clients receive the cue's position in m_audioCues and the clip's index within
			// it, so m_audioCues must be in the same order on every client.
			m_net.RPC("RpcPlay", PhotonTargets.Others, m_audioCues.FindIndex(item => item == cue.gameObject), cue.GetClipIndex(clip));
			m_timeTillIdleComment = UnityEngine.Random.Range(m_minIdleTime, m_maxIdleTime);
			if(m_idleCommentaryState == eIdleCommentaryState.Replay) {
				SetIdleCommentaryState(eIdleCommentaryState.None);
			}
			
			if(UnityEngine.Random.value <= comment.Data.m_chanceOfReply) {
				// A reply follows only when nothing else is waiting and playback started, and it
				// comes from the other commentator.
				if(m_commentQueue.Count == 0 && m_playing != null) {
					if(comment.Commentator == Comment.eCommentator.PlayByPlay) {
						GenerateReply(Comment.eCommentator.Colour);
					} else {
						GenerateReply(Comment.eCommentator.PlayByPlay);
					}
				}
			}
		} else {
			Debug.Log("comment not played: "+ comment.CommentType +", "+  comment.Commentator  +", "+  comment.TeamFocus);
		}
	}
	
	private void AddCommentAndSortQueue(Comment comment) {
		// Dismiss comments never join a non-empty queue, and any other arrival purges the Dismiss
		// entries already waiting. The sort puts higher priority first and then the comment with
		// the least TimeLeft.
		if(m_commentData[(int)comment.CommentType].m_priority != Comment.eCommentPriority.Dismiss) {
			m_commentQueue.RemoveAll(item => m_commentData[(int)item.CommentType].m_priority == Comment.eCommentPriority.Dismiss);
			m_commentQueue.Add(comment);
			m_commentQueue.Sort(new CommentComparer());
		}
	}
	
	private void AddCommentToQueue(Comment.eCommentType commentType, Comment.eCommentator commentator, Comment.eCommentTeamFocus teamFocus) {
		Comment comment = new Comment(m_commentData[(int)commentType], commentator, teamFocus );
		// While a clip plays, InstantOnly is dropped, Interrupt stops the clip, clears the queue
		// and plays at once, and the rest are queued. While silent, an empty queue means immediate
		// playback of any priority; otherwise InstantOnly is dropped and the rest are sorted in.
		if(m_playing != null) {
			if(m_commentData[(int)commentType].m_priority != Comment.eCommentPriority.InstantOnly) {
				if(m_commentData[(int)commentType].m_priority == Comment.eCommentPriority.Interrupt) {
					m_playing.Stop();
					m_commentQueue.Clear();
					PlayClip(comment);
				} else {
					if(m_commentQueue.Count == 0) {
						m_commentQueue.Add(comment);
					} else {
						AddCommentAndSortQueue(comment);
					}
				}
			}
		} else {
			if(m_commentQueue.Count == 0) {
				PlayClip(comment);
			} else {
				if(m_commentData[(int)commentType].m_priority != Comment.eCommentPriority.InstantOnly) {
					AddCommentAndSortQueue(comment);
				}
			}
		}
	}
	
	private void EvaluateMechBallPossession(Mech mech, Comment.eCommentTeamFocus teamFocus) {
		if(m_idleCommentaryState == eIdleCommentaryState.General) {
			// Comments only 0.5 to 1 second after a change of possession, and only if the opposite
			// change is more than 5 seconds old. The cooldown restarts even when the chance roll
			// drops the comment.
			if(mech.GetHasBall() && mech.GetTimeSinceBallGained() > 0.5f && mech.GetTimeSinceBallGained() < 1.0f && mech.GetTimeSinceBallLost() > 5.0f) {
				if(UnityEngine.Random.value <= m_commentData[(int)Comment.eCommentType.GainPossession].m_chanceToPlay)
					AddCommentToQueue(Comment.eCommentType.GainPossession, Comment.eCommentator.PlayByPlay, teamFocus);
				m_timeSincePossessionComment = 0;
			} else if(!mech.GetHasBall() && mech.GetTimeSinceBallLost() > 0.5f && mech.GetTimeSinceBallLost() < 1.0f && mech.GetTimeSinceBallGained() > 5.0f) {
				if(UnityEngine.Random.value <= m_commentData[(int)Comment.eCommentType.LosePossession].m_chanceToPlay)
					AddCommentToQueue(Comment.eCommentType.LosePossession, Comment.eCommentator.PlayByPlay, teamFocus);
				m_timeSincePossessionComment = 0;
			}
		}
	}
	
	private void GenerateReply(Comment.eCommentator replyingCommentator ) {
		
		// The last character of the playing source's name selects the reply rule; names not ending
		// in a digit from 1 to 7 produce no reply.
		string funcNum = m_playing.name.Substring(m_playing.name.Length-1);
		int replyFuncNum = 0;
		if(int.TryParse(funcNum, out replyFuncNum)) {
			Comment.eCommentType commentType = Comment.eCommentType.Null;
			// The int overload of Random.Range excludes its maximum, so this is 1 to 6. In case 3,
			// rolls 1 to 3 give ReplyMisc and 4 to 6 give ReplyDisagree; case 7 splits three ways
			// in thirds.
			int randomChance = Mathf.CeilToInt(UnityEngine.Random.Range(1 , 7));
			switch(replyFuncNum) {
				case 1:commentType = Comment.eCommentType.ReplyMisc;break;
				case 2:commentType = Comment.eCommentType.ReplyDisagree;break;
				case 3:
					if(randomChance <= 3) {
						commentType = Comment.eCommentType.ReplyMisc;
					} else {
						commentType = Comment.eCommentType.ReplyDisagree;
					}
					break;
				case 4:commentType = Comment.eCommentType.ReplyAgree;break;
				case 5:
					if(randomChance <= 3) {
						commentType = Comment.eCommentType.ReplyMisc;
					} else {
						commentType = Comment.eCommentType.ReplyAgree;
					}
					break;
				case 6:
					if(randomChance <= 3) {
						commentType = Comment.eCommentType.ReplyDisagree;
					} else {
						commentType = Comment.eCommentType.ReplyAgree;
					}
					break;
				case 7:
					if (randomChance <= 2) {
						commentType = Comment.eCommentType.ReplyMisc;
					} else if(randomChance <= 4){
						commentType = Comment.eCommentType.ReplyDisagree;
					} else {
						commentType = Comment.eCommentType.ReplyAgree;
					}
					break;
				default:break;
			}
			if(commentType != Comment.eCommentType.Null) { // there is a replyFuncNum specified
				if(UnityEngine.Random.value > 0.95f) {
					commentType = Comment.eCommentType.ReplyDisagree; //Forgive them xD
				}
				AddCommentToQueue(commentType, replyingCommentator, Comment.eCommentTeamFocus.Both);
			}
		}
	}
	
	[PunRPC]
	private void RpcPlay(int cueId, int clipId) {
		// Runs on receiving clients; m_playing is set so GetIsPlaying reflects the mirrored clip,
		// while queue and reply logic stay with the owner.
		AudioClip clip = m_audioCues[cueId].GetComponent<AudioCue>().GetClip(clipId);
		m_playing = SystemAudio.Play(clip);
	}
	
  public class CommentComparer : IComparer<Comment>
  {
    public int Compare(Comment x, Comment y)
    {
      if (x.GetPriority() > y.GetPriority()) return -1;
      if (x.GetPriority() < y.GetPriority()) return 1;
      if (x.TimeLeft < y.TimeLeft) return -1;
      if (x.TimeLeft > y.TimeLeft) return 1;
      return 0;
    }
  }
}
