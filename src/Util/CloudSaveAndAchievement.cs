/*
 * Connects the game to Google Play Games for sign-in, achievements and a cloud copy of the
 * cleared-stage list. Start wires the two buttons and, on the first visit only, calls Init. Init
 * activates the platform and authenticates, and on success it loads the cloud save;
 * ResolveConflict settles conflicts by taking the larger value for each stage. Failed, empty or
 * signed-out loads build the stage select window once so the player can continue without the
 * cloud. After the app resumes, a sign-out is watched for three seconds so the buttons can switch
 * back.
 */
using GooglePlayGames.BasicApi.SavedGame;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

namespace ShadowPlay.Util
{
    // code for google play service : save and achievement handler
    public class CloudSaveAndAchievement : MonoBehaviour
    {
        /// <summary>
        /// This is static, so it survives scene reloads: only the first Start calls Init, and later
        /// ones restore the buttons from the current sign-in state.
        /// </summary>
        public static bool initialized = false;

        // combine these ids array and get a stage theme index
        private static string[] achievementIds = new string[]
        {
            "ACHIEVEMENT_ID_HALLOWEEN", // halloween
            "ACHIEVEMENT_ID_CHRISTMAS", // christmas
            "ACHIEVEMENT_ID_UNDERSEA", // undersea
            "ACHIEVEMENT_ID_UNIVERSE", // universe
            "ACHIEVEMENT_ID_MOUNTAIN"  // mountain
        };


        public Button googlePlayButton;
        public Button googleAchievementButton;

        /// <summary>
        /// Taken from the same GameObject in Start.
        /// </summary>
        StageSelector stageSelector;

        // only lets the cleared state list through when reading save data
        private sealed class ClearedStateBinder : SerializationBinder
        {
            /// <summary>
            /// BinaryFormatter calls this for each type named in the stream. Only a List of Int32
            /// and an int array map to types; any other name throws, so Deserialize stops instead
            /// of creating that type.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The generic name continues with assembly details after the element type, so a
                // prefix match is used.
                if (typeName != null && typeName.StartsWith("System.Collections.Generic.List`1[[System.Int32,"))
                {
                    return typeof(List<int>);
                }
                if (typeName == "System.Int32[]")
                {
                    return typeof(int[]);
                }
                throw new SerializationException("Unexpected type in save data: " + typeName);
            }
        }

        private void Start()
        {
            stageSelector = GetComponent<StageSelector>();

            // hide the sign buttons until they are exactly defined
            googlePlayButton.onClick.AddListener(() =>
            {
                Init();
            });
            googleAchievementButton.onClick.AddListener(() =>
            {
                Social.ShowAchievementsUI();
            });
            // Init's callback or the branch below then shows exactly one of the two.
            googlePlayButton.gameObject.SetActive(false);
            googleAchievementButton.gameObject.SetActive(false);

            if (initialized)
            {
                googlePlayButton.gameObject.SetActive(!Social.localUser.authenticated);
                googleAchievementButton.gameObject.SetActive(Social.localUser.authenticated);

                // Init is skipped on a repeat visit, so the window is built here directly.
                stageSelector.InstantiateStageSelectWindow();
            }
            else
            {
                Init();
            }
        }

        // one-time function to initialize google play service. it is already done from androidmanifest but it must be needed for other builds
        public bool Init()
        {
            // EnableSavedGames is what makes the SavedGame calls in the upload and load methods
            // available.
            var config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
                .EnableSavedGames()
                .Build();
            GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
            GooglePlayGames.PlayGamesPlatform.Activate();

            Debug.Log("Authenticating...");
            Social.localUser.Authenticate((bool result) => {
                // The component is looked up when the callback runs instead of being captured, so
                // the handler acts on whatever object carries the manager tag at that moment; if
                // there is none, the result is ignored.
                var manager = GameObject.FindWithTag("manager")?.GetComponent<CloudSaveAndAchievement>();

                if (manager == null)
                {
                    return;
                }

                if (result)
                {
                    Debug.Log("Authenticate successed");
                    manager.googlePlayButton.gameObject.SetActive(false);
                    manager.googleAchievementButton.gameObject.SetActive(true);

                    StageSelector.CheckAchievement();
                    manager.LoadClearedStateFromCloud(StageSelector.CLEARED_STATE_NAME);
                }
                else
                {
                    Debug.Log("Authenticate failed");
                    manager.googlePlayButton.gameObject.SetActive(true);
                    manager.googleAchievementButton.gameObject.SetActive(false);

                    // Checked so that a window already built by another path is not built a second
                    // time.
                    if (!manager.stageSelector.stageSelectInstantiated)
                    {
                        manager.stageSelector.InstantiateStageSelectWindow();
                    }
                }
            });

            // Set as soon as authentication is requested, before its callback arrives; Init
            // returns true whatever the outcome.
            initialized = true;
            return true;
        }

        // increase the achievement progress by theme index
        public static bool SetAchievementProgress(int themeIndex, int valueToSet)
        {
            // themeIndex must be 0 to 4 to match the five ids; any other value throws before the
            // sign-in check.
            string id = achievementIds[themeIndex];

            Debug.Log(string.Format("trying to set progress for {0}, value to set is {1}.", id, valueToSet));

            if (!Social.localUser.authenticated)
            {
                return false;
            }

            int current;
            GetAchievementProgress(themeIndex, out current);

            // Progress only moves upward, by the difference: with 3 current steps, a target of 5
            // increments by 2, while a target of 2 changes nothing, yet both calls return true.
            if (current < valueToSet)
            {
                Debug.Log(string.Format("setting the progress of {0}, the increment value is {1}", id, valueToSet - current));
                // The completion result is discarded.
                GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(id, valueToSet - current, (bool b) => { });
            }

            return true;
        }

        // fetch the achievement progress for achievement UI
        public static bool GetAchievementProgress(int themeIndex, out int progress)
        {
            // When signed out, progress is 0 and the method returns false.
            if (!Social.localUser.authenticated)
            {
                progress = 0;
                return false;
            }

            string id = achievementIds[themeIndex];

            var achievement = GooglePlayGames.PlayGamesPlatform.Instance.GetAchievement(id);

            progress = achievement.CurrentSteps;
            Debug.Log(string.Format("current progress of {0} is {1}.", id, progress));

            return true;
        }

        // upload the data file that has the information about the cleared state
        public static bool UploadFileToCloud(string filename, byte[] data)
        {
            Debug.Log("Uploading file to cloud...");

            if (!Social.localUser.authenticated)
            {
                Debug.Log("User is not authenticated");
                return false;
            }

            // this call is required for LoadClearedStateFromCloud
            GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.OpenWithManualConflictResolution(filename, GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork, true, ResolveConflict, (status, metadata) =>
            {
                // A failed open ends here with nothing committed, although the caller has already
                // received true.
                if (status != SavedGameRequestStatus.Success)
                {
                    return;
                }
                Debug.Log("Commiting update...");
                // The empty metadata update means only the data bytes change; the commit result is
                // only logged.
                GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.CommitUpdate(metadata, new SavedGameMetadataUpdate.Builder().Build(), data, (s, m) =>
                {
                    Debug.Log(string.Format("Done commiting. result is {0}", s));
                });
            });

            // Logged as soon as the requests are issued, before the open and commit callbacks run,
            // so true means the upload started, not that it was saved.
            Debug.Log("Done uploading");

            return true;
        }

        // callback function for resolving cloud save conflicts
        private static void ResolveConflict(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData,
            ISavedGameMetadata unmerged, byte[] unmergedData)
        {

            Debug.Log("Resolving conflict...");
            // cases of resolving
            if (originalData == null || originalData.Length == 0)
            {
                // back to the final version
                resolver.ChooseMetadata(unmerged);
                // When both payloads are empty this branch is taken, so the unmerged version wins.
                return;
            }
            else if (unmergedData == null || unmergedData.Length == 0)
            {
                // back to the initial version
                resolver.ChooseMetadata(original);
                return;
            }

            // case of merge conflict : merge two data files
            // currently, it just picks the greater value out of corresponding values
            var bf = new BinaryFormatter();
            // The binder limits which types the two payloads can produce.
            bf.Binder = new ClearedStateBinder();
            var originalStream = new MemoryStream(originalData);
            var originalClearedState = (List<int>)bf.Deserialize(originalStream);
            originalStream.Close();
            originalStream.Dispose();

            var unmergedStream = new MemoryStream(unmergedData);
            var unmergedClearedState = (List<int>)bf.Deserialize(unmergedStream);
            unmergedStream.Close();
            unmergedStream.Dispose();

            // The result is as long as the longer list and starts as zeros. Positions that only
            // one list covers are copied from it, and shared positions take the larger value, so
            // original [1,3] and unmerged [2,0,4] give [2,3,4].
            var resultClearedState = new List<int>(new int[Mathf.Max(originalClearedState.Count, unmergedClearedState.Count)]);
            for (int i = 0; i < resultClearedState.Count; i++)
            {
                if (originalClearedState.Count <= i)
                {
                    resultClearedState[i] = unmergedClearedState[i];
                    continue;
                }
                if (unmergedClearedState.Count <= i)
                {
                    resultClearedState[i] = originalClearedState[i];
                    continue;
                }
                resultClearedState[i] = Mathf.Max(unmergedClearedState[i], originalClearedState[i]);
            }

            Debug.Log(string.Format("original clearedState is: {0}", string.Join(", ", originalClearedState.ToArray())));
            Debug.Log(string.Format("unmerged cleraedState is: {0}", string.Join(", ", unmergedClearedState.ToArray())));
            Debug.Log(string.Format("final clearedState is: {0}", string.Join(", ", resultClearedState.ToArray())));

            var resultStream = new MemoryStream();
            bf.Serialize(resultStream, resultClearedState);
            // Resolved against the original metadata, with an empty update and the merged list
            // serialized in the same List<int> form.
            resolver.ResolveConflict(original, new SavedGameMetadataUpdate.Builder().Build(), resultStream.ToArray());
            resultStream.Close();
            resultStream.Dispose();
        }

        // download cleared data file and update local cache by the downloaded file
        private bool LoadClearedStateFromCloud(string filename)
        {
            Debug.Log("Loading from cloud...");

            if (!Social.localUser.authenticated)
            {
                Debug.Log("Not authenticated.");
                // Builds the window only if no earlier path has built it, so a signed-out player
                // still gets a stage list.
                if (!stageSelector.stageSelectInstantiated)
                {
                    stageSelector.InstantiateStageSelectWindow();
                }
                return false;
            }

            // The true argument prefetches both versions on a conflict, which gives
            // ResolveConflict the byte arrays it merges.
            GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.OpenWithManualConflictResolution(filename, GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork, true, ResolveConflict, CheckCloudSave);

            // True only means the open was requested; the outcome arrives in CheckCloudSave.
            return true;
        }


        // check the cloud file and see whether it was failed to open or failed to read
        private void CheckCloudSave(SavedGameRequestStatus status, ISavedGameMetadata metadata)
        {
            Debug.Log("Opening cloud save...");

            // Each failure below ends the same way: it builds the window if it is missing and
            // stops without touching local data.
            if (status != SavedGameRequestStatus.Success)
            {
                Debug.Log("Opening cloud file failed.");
                if (!stageSelector.stageSelectInstantiated)
                {
                    stageSelector.InstantiateStageSelectWindow();
                }
                return;
            }

            GooglePlayGames.PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(metadata, (SavedGameRequestStatus stat, byte[] data) =>
            {
                Debug.Log("Reading cloud file...");

                if (stat != SavedGameRequestStatus.Success)
                {
                    Debug.Log("Reading cloud file failed.");
                    if (!stageSelector.stageSelectInstantiated)
                    {
                        stageSelector.InstantiateStageSelectWindow();
                    }
                    return;
                }

                // An empty file means there is no cloud save yet, so the window is built, unless it
                // already is, without applying anything.
                if (data == null || data.Length == 0)
                {
                    if (!stageSelector.stageSelectInstantiated)
                    {
                        stageSelector.InstantiateStageSelectWindow();
                    }
                    return;
                }

                var ms = new MemoryStream(data);
                var bf = new BinaryFormatter();
                bf.Binder = new ClearedStateBinder();
                List<int> clearedState = (List<int>)bf.Deserialize(ms);
                ms.Close();
                ms.Dispose();

                // Unlike the other paths, this one does not build the window itself; the
                // downloaded list is handed to CompareAndApplyClearedStates.
                stageSelector.CompareAndApplyClearedStates(clearedState);
            });
        }

        // this code is necessary in case the app is closed when cloud save is spinning
        // on each resumes, check if the app is sign in to either the google play
        // then change the google play button state
        // a little bit waiting time is given to take quite time to spinning
        private void OnApplicationPause(bool pause)
        {
            // Runs only on resume; the watch starts together with a timer that stops it.
            if (!pause)
            {
                // For example, a sign-out noticed 2 s after resuming swaps the buttons, while one
                // noticed after 3 s does not.
                var checkSignout = StartCoroutine(CheckSignout());
                StartCoroutine(CancelCheckSignout(checkSignout));
            }
        }

        private IEnumerator CheckSignout()
        {
            // Checked every frame; once the user is no longer authenticated, the sign-in button
            // returns and the achievements button is hidden.
            yield return new WaitUntil(() => !Social.localUser.authenticated);
            googlePlayButton.gameObject.SetActive(true);
            googleAchievementButton.gameObject.SetActive(false);
        }

        private IEnumerator CancelCheckSignout(Coroutine c)
        {
            // After 3 s the watch is stopped, whether or not it has seen a sign-out.
            yield return new WaitForSeconds(3f);
            StopCoroutine(c);
        }

    }

}
