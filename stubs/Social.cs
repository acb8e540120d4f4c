// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): one local
// player, shared with the Play Games stand-in; its best scores and achievement progress are kept in
// files under Application.persistentDataPath. Also holds StandIns.Reset for the engine host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public enum UserScope { Global, FriendsOnly }

    public interface IUserProfile
    {
        string id { get; }
        string userName { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IScore
    {
        string userID { get; }
        long value { get; }
    }

    public interface ILeaderboard
    {
        string id { get; set; }
        UserScope userScope { get; set; }
        IScore[] scores { get; }
        void LoadScores(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private const string ScoresFile = "social_scores.txt";
        private const string AchievementsFile = "social_achievements.txt";

        // The one local player, shared with the Play Games stand-in.
        internal static bool signedIn;

        public static ILocalUser localUser => LocalUser.Instance;

        public static ILeaderboard CreateLeaderboard() => new Leaderboard();

        // The local player is the only user there is.
        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            if (signedIn && Array.IndexOf(userIDs, LocalUser.Instance.id) >= 0)
            {
                callback(new IUserProfile[] { LocalUser.Instance });
                return;
            }
            callback(new IUserProfile[0]);
        }

        // Keeps the highest progress per achievement.
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (!signedIn)
            {
                callback(false);
                return;
            }
            Dictionary<string, string> kept = Read(AchievementsFile);
            if (!kept.TryGetValue(achievementID, out string old) || double.Parse(old, CultureInfo.InvariantCulture) < progress)
            {
                kept[achievementID] = progress.ToString("R", CultureInfo.InvariantCulture);
                Write(AchievementsFile, kept);
            }
            callback(true);
        }

        // Keeps the best score per leaderboard.
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!signedIn)
            {
                callback(false);
                return;
            }
            Dictionary<string, string> kept = Read(ScoresFile);
            if (!kept.TryGetValue(board, out string old) || long.Parse(old, CultureInfo.InvariantCulture) < score)
            {
                kept[board] = score.ToString(CultureInfo.InvariantCulture);
                Write(ScoresFile, kept);
            }
            callback(true);
        }

        // There is no leaderboard screen to show.
        public static void ShowLeaderboardUI()
        {
        }

        // One id=value a line.
        private static Dictionary<string, string> Read(string file)
        {
            Dictionary<string, string> kept = new Dictionary<string, string>();
            string path = Path.Combine(Application.persistentDataPath, file);
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int equals = line.LastIndexOf('=');
                    kept[line.Substring(0, equals)] = line.Substring(equals + 1);
                }
            }
            return kept;
        }

        private static void Write(string file, Dictionary<string, string> kept)
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> entry in kept)
            {
                lines.Add(entry.Key + "=" + entry.Value);
            }
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, file), lines);
        }

        // The one local player. Signing in through Social or Play Games signs in this player.
        private class LocalUser : ILocalUser
        {
            internal static readonly LocalUser Instance = new LocalUser();

            public string id => "local";
            public string userName => "Player";
            public bool authenticated => signedIn;

            public void Authenticate(Action<bool> callback)
            {
                // Sign-in here never fails and shows nothing: it sets signedIn and calls back true
                // at once, unlike Unity, where Authenticate goes through the active social
                // platform and can report failure.
                signedIn = true;
                callback(true);
            }
        }

        private class Score : IScore
        {
            public string userID { get; set; }
            public long value { get; set; }
        }

        private class Leaderboard : ILeaderboard
        {
            public string id { get; set; }
            public UserScope userScope { get; set; }
            public IScore[] scores { get; private set; } = new IScore[0];

            // Only the local player's kept score, whatever the scope.
            public void LoadScores(Action<bool> callback)
            {
                if (!signedIn)
                {
                    callback(false);
                    return;
                }
                if (Read(ScoresFile).TryGetValue(id, out string kept))
                {
                    scores = new IScore[] { new Score { userID = LocalUser.Instance.id, value = long.Parse(kept, CultureInfo.InvariantCulture) } };
                }
                else
                {
                    scores = new IScore[0];
                }
                callback(true);
            }
        }
    }

    internal static class StandIns
    {
        // Puts every outside-SDK stand-in back to its first state. The engine host calls it
        // between runs.
        internal static void Reset()
        {
            Social.signedIn = false;
            IronSource.Agent.RewardedVideoReady = false;
            IronSource.Agent.InterstitialReady = false;
            IronSourceEvents.Clear();
            UnityPurchasing.StoreOpen = false;
            UnityPurchasing.ApprovePurchases = false;
            UnityPurchasing.Price = "$0.99";
            Everyplay.recording = false;
            Everyplay.paused = false;
            Language.current = LanguageCode.EN;
            // Clearing the cached tables makes the next Language.Get read the language files from
            // disk again.
            Language.tables.Clear();
        }
    }
}
