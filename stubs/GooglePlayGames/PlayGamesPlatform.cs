// Stand-in for the Google Play Games plug-in's platform: sign-in, achievements and saved games kept in memory.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        // Test-only switch: Authenticate signs in only while this is set.
        public static bool signInForTests;
        // Test-only: while holdSignInForTests is set, Authenticate keeps its callback in heldSignInForTests unanswered.
        public static bool holdSignInForTests;
        public static Action<bool> heldSignInForTests;
        public static int achievementsUIShown;

        private static PlayGamesPlatform instance;
        private static bool signedIn;
        private static Dictionary<string, int> steps;
        private static Dictionary<string, byte[]> files, conflicts;

        private static Dictionary<string, int> Steps => steps ??= new Dictionary<string, int>();
        private static Dictionary<string, byte[]> Files => files ??= new Dictionary<string, byte[]>();
        private static Dictionary<string, byte[]> Conflicts => conflicts ??= new Dictionary<string, byte[]>();

        public static PlayGamesPlatform Instance => instance ??= new PlayGamesPlatform();

        public ILocalUser localUser => new LocalUser();

        public ISavedGameClient SavedGame => new SavedGameClient();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        // Test-only: leaves a second, conflicting version of a saved game for the next open.
        public static void AddConflictForTests(string filename, byte[] data)
        {
            Conflicts[filename] = data;
        }

        public void ShowAchievementsUI()
        {
            achievementsUIShown++;
        }

        public void IncrementAchievement(string achievementId, int stepsToIncrement, Action<bool> callback)
        {
            Steps.TryGetValue(achievementId, out int current);
            Steps[achievementId] = current + stepsToIncrement;
            callback(true);
        }

        public Achievement GetAchievement(string achievementId)
        {
            Steps.TryGetValue(achievementId, out int current);
            return new Achievement { CurrentSteps = current };
        }

        private sealed class LocalUser : ILocalUser
        {
            public bool authenticated => signedIn;

            public void Authenticate(Action<bool> callback)
            {
                if (holdSignInForTests)
                {
                    heldSignInForTests = callback;
                    return;
                }
                signedIn = signInForTests;
                callback(signedIn);
            }
        }

        private sealed class Metadata : ISavedGameMetadata
        {
            public string Filename { get; set; }
        }

        private sealed class Resolver : IConflictResolver
        {
            public ISavedGameMetadata unmerged;
            public byte[] unmergedData;

            public void ChooseMetadata(ISavedGameMetadata chosenMetadata)
            {
                if (chosenMetadata == unmerged)
                {
                    Files[unmerged.Filename] = unmergedData;
                }
            }

            public void ResolveConflict(ISavedGameMetadata chosenMetadata, SavedGameMetadataUpdate metadataUpdate, byte[] updatedData)
            {
                Files[chosenMetadata.Filename] = updatedData;
            }
        }

        private sealed class SavedGameClient : ISavedGameClient
        {
            public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict,
                ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
            {
                if (!signedIn)
                {
                    completedCallback(SavedGameRequestStatus.AuthenticationError, null);
                    return;
                }
                if (!Files.ContainsKey(filename))
                {
                    Files[filename] = new byte[0];
                }
                var metadata = new Metadata { Filename = filename };
                if (Conflicts.Remove(filename, out byte[] other))
                {
                    var resolver = new Resolver { unmerged = new Metadata { Filename = filename }, unmergedData = other };
                    conflictCallback(resolver, metadata, prefetchDataOnConflict ? Files[filename] : null,
                        resolver.unmerged, prefetchDataOnConflict ? other : null);
                }
                completedCallback(SavedGameRequestStatus.Success, metadata);
            }

            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
                Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                Files[metadata.Filename] = updatedBinaryData;
                callback(SavedGameRequestStatus.Success, metadata);
            }

            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
            {
                completedCallback(SavedGameRequestStatus.Success, Files[metadata.Filename]);
            }
        }
    }
}
