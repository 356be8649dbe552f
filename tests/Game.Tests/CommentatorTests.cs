// The commentator (issue 11): the job (a goal plays a comment) and the comment queue's rules, grouped.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Tests
{
	public class CommentatorTests
	{
		static string Playing(SystemCommentator c)
		{
			var source = (AudioSource)Example.Util.Get(c, "m_playing");
			// This gives null when nothing is playing, so a stopped source does not report its
			// last clip's name.
			return source != null && source.isPlaying ? source.name : null;
		}

		static List<Comment> Queue(SystemCommentator c) { return (List<Comment>)Example.Util.Get(c, "m_commentQueue"); }

		static string Types(SystemCommentator c) { return string.Join(" ", Queue(c).Select(item => item.CommentType)); }

		[Fact]
		public void Job_AGoalPlaysAScoreComment()
		{
			Arena.Start();
			Arena.Score(1);
			Game.Frames(3);
			Assert.Contains("commentator: playing CommentScore_", Arena.Show());
		}

		[Fact]
		public void Queue_PriorityThenAge_InstantOnlyAndDismissDropped_InterruptClearsAndKeepsItsReply_QueuedOnesGetRepliesToo_RemotePlaysTheIndex()
		{
			AchievementTests.BootWithoutSteam();
			AchievementTests.SceneGame();
			var c = Object.Instantiate(Example.Prefabs.Commentator).GetComponent<SystemCommentator>();
			var data = (CommentData[])Example.Util.Get(c, "m_commentData");
			// Replies are off for every type, so the queue holds only what the test adds. Single
			// types are switched back on below.
			foreach (CommentData item in data)
				item.m_chanceOfReply = 0f;

			c.AddCommentToQueue(Comment.eCommentType.GameIntro);                 // nothing playing: plays at once
			Assert.StartsWith("CommentGameIntro_", Playing(c));
			c.AddCommentToQueue(Comment.eCommentType.Shooting);                  // InstantOnly: dropped while one plays
			c.AddCommentToQueue(Comment.eCommentType.Squish);                    // Wait
			// One frame apart, the two Wait comments differ in age. Their queue order then shows
			// that the older one goes first.
			Game.Frames(1);
			c.AddCommentToQueue(Comment.eCommentType.Invade);                    // Wait, younger
			c.AddCommentToQueue(Comment.eCommentType.GameStart);                 // GivePriority: first
			c.AddCommentToQueue(Comment.eCommentType.General);                   // Dismiss: dropped
			Assert.Equal("GameStart Squish Invade", Types(c));

			// A chance of 1 makes the reply certain, so the assertions don't depend on a random
			// roll.
			data[(int)Comment.eCommentType.Score].m_chanceOfReply = 1f;
			c.AddCommentToQueue(Comment.eCommentType.Score, Comment.eCommentTeamFocus.Team1); // Interrupt: clears, plays, the other one replies
			string score = Playing(c);
			Assert.StartsWith("CommentScore_", score);
			Comment reply = Assert.Single(Queue(c));
			Assert.Contains(reply.CommentType, new[] { Comment.eCommentType.ReplyAgree, Comment.eCommentType.ReplyDisagree, Comment.eCommentType.ReplyMisc });
			// The reply comes from the other commentator. It is play-by-play exactly when the
			// score clip is not a "_pbp" one.
			Assert.NotEqual(score.Contains("_pbp"), reply.Commentator == Comment.eCommentator.PlayByPlay);

			Game.Frames(130);                                                  // the 2 s clip ends: the reply plays
			Assert.StartsWith("Comment" + reply.CommentType + "_" + Comment.CommentatorNames[(int)reply.Commentator], Playing(c));
			Assert.Empty(Queue(c));
			data[(int)Comment.eCommentType.Squish].m_chanceOfReply = 1f;
			c.AddCommentToQueue(Comment.eCommentType.Squish);                   // Wait: played from the queue after the reply, and replied to
			Game.Frames(130);
			Assert.StartsWith("CommentSquish_", Playing(c));
			Assert.Contains(Assert.Single(Queue(c)).CommentType, new[] { Comment.eCommentType.ReplyAgree, Comment.eCommentType.ReplyDisagree, Comment.eCommentType.ReplyMisc });

			// A client plays what the owner sends: cue index and clip index
			var cues = (List<GameObject>)Example.Util.Get(c, "m_audioCues");
			// RpcPlay is private and is invoked as a client would receive it, with cue index 3 and
			// clip index 1.
			typeof(SystemCommentator).GetMethod("RpcPlay", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { 3, 1 });
			Assert.Equal(cues[3].GetComponent<AudioCue>().GetClip(1).name, Playing(c));
		}
	}
}
