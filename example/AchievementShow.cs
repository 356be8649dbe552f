// `show` extras for achievements and the commentator: the unlocked achievements and the progress of the others,
// and the comment playing (its clip, named after the cue) and queued.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Example
{
	public static class AchievementShow
	{
		public static void Write(TextWriter o)
		{
			// The profile comes from the m_profile field, read by name, and only while the
			// achievements singleton is valid. Otherwise profile stays null and no achievements
			// line is written at all.
			var profile = Singleton<SystemAchievements>.GetValid() ? (AchievementProfile)Util.Get(Systems.Achievements, "m_profile") : null;
			if (profile != null)
			{
				var progress = new List<string>();
				// Only achievements still locked with progress above zero are listed. The fraction
				// is scaled to a percentage before formatting, so 0.25 is passed to Program.F as
				// 25 and followed by "%".
				foreach (AchievementBase achievement in profile.GetAchievements())
					if (!achievement.GetUnlocked() && achievement.GetProgressSanitised() > 0f)
						progress.Add(achievement.GetData().m_name + " " + Program.F(achievement.GetProgressSanitised() * 100f) + "%");
				o.WriteLine("achievements: unlocked " + (profile.GetUnlockedList().Count > 0 ? string.Join(", ", profile.GetUnlockedList()) : "none")
					+ (progress.Count > 0 ? "; progress " + string.Join(", ", progress) : ""));
			}

			if (Singleton<SystemCommentator>.GetValid())
			{
				var playing = (AudioSource)Util.Get(Systems.Commentator, "m_playing");
				var queue = new List<string>();
				// Each queued comment prints as its type, a slash, then the name from
				// CommentatorNames, indexed by the Commentator enum's integer value.
				foreach (Comment comment in (List<Comment>)Util.Get(Systems.Commentator, "m_commentQueue"))
					queue.Add(comment.CommentType + "/" + Comment.CommentatorNames[(int)comment.Commentator]);
				// A source that exists but has stopped reads as silent, the same as a null one.
				o.WriteLine("commentator: " + (playing != null && playing.isPlaying ? "playing " + playing.name : "silent")
					+ (queue.Count > 0 ? ", queue " + string.Join(" ", queue) : ""));
			}
		}
	}
}
