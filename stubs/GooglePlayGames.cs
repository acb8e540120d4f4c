// Stand-in for the Google Play Games plugin: sign-in is the one local player that the Social
// stand-in also uses, and saved games are files under Application.persistentDataPath. Every
// callback is called at once.
using System;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public ISavedGameClient SavedGame { get; } = new FileSavedGameClient();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
        }

        public static void Activate()
        {
        }

        public bool IsAuthenticated() => UnityEngine.Social.localUser.authenticated;

        public void Authenticate(Action<bool> callback)
        {
            UnityEngine.Social.localUser.Authenticate(callback);
        }
    }

    // Each saved game is the file <name>.savedgame; one not yet written reads as empty.
    internal class FileSavedGameClient : ISavedGameClient
    {
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            // Succeeds at once and resolves no conflicts, where the plugin reaches the Play Games
            // service and answers later.
            callback(SavedGameRequestStatus.Success, new FileSavedGameMetadata(filename));
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            // The metadata update is ignored and only the bytes are written, while the plugin also
            // stores the description and playtime it carries.
            File.WriteAllBytes(PathOf(metadata), updatedBinaryData);
            callback(SavedGameRequestStatus.Success, metadata);
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            string path = PathOf(metadata);
            completedCallback(SavedGameRequestStatus.Success, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
        }

        public void Delete(ISavedGameMetadata metadata)
        {
            File.Delete(PathOf(metadata));
        }

        private static string PathOf(ISavedGameMetadata metadata)
        {
            return Path.Combine(UnityEngine.Application.persistentDataPath, ((FileSavedGameMetadata)metadata).Filename + ".savedgame");
        }
    }

    internal class FileSavedGameMetadata : ISavedGameMetadata
    {
        public readonly string Filename;

        public FileSavedGameMetadata(string filename)
        {
            Filename = filename;
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames() => this;

            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }

    public enum DataSource { ReadCacheOrNetwork }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus { Success }

    public enum ConflictResolutionStrategy { UseLongestPlaytime }

    public interface ISavedGameMetadata
    {
    }

    public struct SavedGameMetadataUpdate
    {
        public class Builder
        {
            public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate();
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void Delete(ISavedGameMetadata metadata);
    }
}
