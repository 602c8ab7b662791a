// Stand-in for the sign-in part of the game maker's framework "G" (G.Platform: Google Play Games
// on Android, Game Center on iOS). Nobody is signed in; achievements are recorded and logged,
// leaderboard calls logged.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static partial class G
{
    /// <summary>The achievements and leaderboards of the platform's game service.</summary>
    public interface IGamePlatform
    {
        void SetAchievementComplete(string achievementId);

        void ReportLeaderboardScore(string leaderboardId, int score);

        void ShowLeaderboardUi(string leaderboardId);
    }

    public static class Platform
    {
        static readonly List<string> s_achievements = new List<string>();
        static readonly IGamePlatform s_game = new RecordingGamePlatform();

        /// <summary>The game service of this platform.</summary>
        public static IGamePlatform Game { get { return s_game; } }

        /// <summary>GameCenter on iPhone, Google elsewhere (Application.platform).</summary>
        public static ServiceType GameType
        {
            get { return Application.platform == RuntimePlatform.IPhonePlayer ? ServiceType.GameCenter : ServiceType.Google; }
        }

        /// <summary>Achievement ids set complete, in call order.</summary>
        public static IReadOnlyList<string> AchievementsCompleted { get { return s_achievements; } }

        /// <summary>Always false: nobody is signed in.</summary>
        public static bool IsAuth(ServiceType type)
        {
            return false;
        }

        /// <summary>After a frame, leaves the result failed (IsGameCenterFail for GameCenter).</summary>
        public static IEnumerator ProcessAuth(ServiceType type, AuthResult result)
        {
            Debug.Log("Platform auth " + type + ": not signed in (stand-in)");
            yield return null;

            result.IsSuccess = false;
            result.IsGameCenterFail = type == ServiceType.GameCenter;
        }

        /// <summary>After a frame, leaves the info empty.</summary>
        public static IEnumerator ProcessGetSocialInfo(ServiceType type, SocialInfo info)
        {
            Debug.Log("Platform social info " + type + ": none (stand-in)");
            yield return null;
        }

        sealed class RecordingGamePlatform : IGamePlatform
        {
            public void SetAchievementComplete(string achievementId)
            {
                s_achievements.Add(achievementId);
                Debug.Log("Achievement complete: " + achievementId);
            }

            public void ReportLeaderboardScore(string leaderboardId, int score)
            {
                Debug.Log("Leaderboard score: " + leaderboardId + " " + score);
            }

            public void ShowLeaderboardUi(string leaderboardId)
            {
                Debug.Log("Leaderboard UI: " + leaderboardId);
            }
        }
    }
}
