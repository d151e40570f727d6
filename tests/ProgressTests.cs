/*
 * Checks how cleared-stage progress moves between the local save file, the platform's cloud copy,
 * achievements and the title's stage buttons. Progress is a list of counts, one per theme. A merge
 * keeps the larger value of each entry and writes the result locally and to the cloud, and the
 * title is reloaded only when the cloud had more. Other tests cover a sign-in answered late, cloud
 * conflicts, and StageSelector's next-stage queries, whose name lookup also moves the current
 * stage.
 */
using System.IO;
using System.Linq;
using GooglePlayGames;
using ShadowPlay.Example;
using ShadowPlay.Util;
using UnityEngine;
using Xunit;

namespace ShadowPlay.Tests
{
    public class ProgressTests : GameTest
    {
        /// <summary>
        /// Managers sit on the object tagged manager in the title scene.
        /// </summary>
        static T Manager<T>() where T : Component => GameObject.FindWithTag("manager").GetComponent<T>();
        // Signs in and leaves a cloud copy, as another device would have.
        static void CloudCopy(int[] state)
        {
            PlayGamesPlatform.signInForTests = true;
            PlayGamesPlatform.Activate();
            Social.localUser.Authenticate(_ => { });
            CloudSaveAndAchievement.UploadFileToCloud(SAVE, Bytes(state));
        }

        [Fact]
        public void SignInSyncsAchievementsAndKeepsHigherCloudProgress()
        {
            // The cloud holds {3, 0, 2, 1, 1}, but the title loads signed out, so only the sign-in
            // button shows and one stage of theme 0 stays locked.
            CloudCopy(new[] { 3, 0, 2, 1, 1 });
            PlayGamesPlatform.signInForTests = false;
            Host.LoadScene(Scenes.TITLE);
            Host.Step();
            var cloud = Manager<CloudSaveAndAchievement>();
            Assert.True(cloud.googlePlayButton.gameObject.activeSelf);
            Assert.False(cloud.googleAchievementButton.gameObject.activeSelf);
            Assert.Single(StageButtons(0), b => !b.interactable);

            PlayGamesPlatform.signInForTests = true;
            // Signing in merges with the local progress entry by entry to {3, 2, 2, 1, 1} in both
            // the file and the cloud, and sets the achievement to 2 steps.
            cloud.googlePlayButton.onClick.Invoke();
            Assert.Equal(2, PlayGamesPlatform.Instance.GetAchievement("ACHIEVEMENT_ID_HALLOWEEN").CurrentSteps);
            Assert.Equal(new[] { 3, 2, 2, 1, 1 }, SaveFile());
            Assert.Equal(SaveFile(), Cloud());
            // The cloud had more, so the next frame reloads the title; the old manager compares
            // equal to null as a destroyed object, and the new one opens the stages and hides the
            // sign-in button.
            Host.Step();
            Assert.True(cloud == null);
            cloud = Manager<CloudSaveAndAchievement>();
            Assert.False(cloud.googlePlayButton.gameObject.activeSelf);
            Assert.All(StageButtons(0), b => Assert.True(b.interactable));
            Assert.Equal(3, StageButtons(1).Count(b => b.interactable));
            // The achievements button opens the platform's achievement UI once.
            cloud.googleAchievementButton.onClick.Invoke();
            Assert.Equal(1, PlayGamesPlatform.achievementsUIShown);
        }

        [Fact]
        public void SignInAfterAFailureWithAnEmptyCloudKeepsOneWindow()
        {
            Host.LoadScene(Scenes.TITLE);
            Host.Step();
            PlayGamesPlatform.signInForTests = true;
            Manager<CloudSaveAndAchievement>().googlePlayButton.onClick.Invoke();
            // A second sign-in, answered with an empty cloud, still leaves five theme buttons
            // rather than a second set.
            Assert.Equal(5, GameObject.Find("content").transform.childCount);
        }

        [Fact]
        public void SignInAnsweredAfterTheTitleReloadsAppliesToTheNewTitle()
        {
            CloudCopy(new[] { 3, 0, 2, 1, 1 });
            // Holding keeps the sign-in callback unanswered while resetProgress reloads the title;
            // handing that kept callback to Authenticate with holding off answers it, and the
            // merge reaches the new title's file and buttons.
            PlayGamesPlatform.holdSignInForTests = true;
            Host.LoadScene(Scenes.TITLE);
            Host.Step();
            GameObject.Find("resetProgress").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Host.Step();
            PlayGamesPlatform.holdSignInForTests = false;
            Social.localUser.Authenticate(PlayGamesPlatform.heldSignInForTests);
            Host.Step();
            Assert.Equal(new[] { 3, 2, 2, 1, 1 }, SaveFile());
            Assert.All(StageButtons(0), b => Assert.True(b.interactable));
        }

        [Theory]
        [InlineData(new[] { 2, 0 }, new[] { 1, 3, 1 }, new[] { 2, 3, 1, 0, 0 })]
        [InlineData(null, new[] { 1, 3, 1 }, new[] { 1, 3, 1, 0, 0 })]
        [InlineData(new[] { 2, 0 }, null, new[] { 2, 0, 0, 0, 0 })]
        public void ConflictingCloudVersionsMerge(int[] original, int[] other, int[] result)
        {
            // The local file starts as five zeros, so the result comes only from the cloud copy
            // and the conflicting version.
            File.WriteAllBytes(Application.persistentDataPath + "/" + SAVE, Bytes(new int[5]));
            CloudCopy(original);
            PlayGamesPlatform.AddConflictForTests(SAVE, Bytes(other));
            Host.LoadScene(Scenes.TITLE);
            Host.Step();
            Assert.Equal(result, SaveFile());
            // After resolving the conflict the title still builds its stage selection.
            Assert.True(Manager<StageSelector>().stageSelectInstantiated);
        }

        [Theory]
        [InlineData(new[] { 3, 0, 2 }, new[] { 3, 2, 2, 1, 1 })]
        [InlineData(new[] { 1, 0 }, null)]
        [InlineData(new[] { 2, 2, 2, 1, 1, 4 }, new[] { 2, 2, 2, 1, 1, 4 })]
        public void CloudStateComparison(int[] cloud, int[] saved)
        {
            // {3, 0, 2} beats the local first entry and is saved merged; {1, 0} has nothing
            // higher, so nothing is written; a sixth entry is saved as given.
            Host.LoadScene(Scenes.TITLE);
            Host.Step();
            var selector = Manager<StageSelector>();
            selector.CompareAndApplyClearedStates(cloud.ToList());
            Assert.Equal(saved, SaveFile());
            Host.Step();
            // The title is reloaded only when the cloud had more.
            Assert.Equal(saved != null, selector == null);
        }

        [Fact]
        public void NextStageRules()
        {
            Host.LoadScene(Scenes.TITLE);
            Host.Step();
            ThemeButton(0).onClick.Invoke();
            StageButtons(0)[0].onClick.Invoke();
            // Theme 0's first stage has no stage before it, and its next one is open.
            Assert.False(StageSelector.IsNextStageExists(-1));
            Assert.False(StageSelector.IsNextStageAvailable(-1));
            Assert.Null(StageSelector.GetNextStageName(-1));
            Assert.True(StageSelector.IsNextStageAvailable(1));

            // From Stage_1_3 each GetNextStageName call also moves the current stage, so later
            // queries answer from the stage just named. Forward from Stage_1_4 the next stage,
            // Stage_2_1, is open; back from Stage_2_1 comes the locked Stage_1_4, then Stage_1_3.
            StageButtons(0)[2].onClick.Invoke();
            Assert.True(StageSelector.IsNextStageExists(1));
            Assert.False(StageSelector.IsNextStageAvailable(1));
            Assert.Equal("Stage_1_4", StageSelector.GetNextStageName(1));
            Assert.True(StageSelector.IsNextStageAvailable(1));
            Assert.Equal("Stage_2_1", StageSelector.GetNextStageName(1));
            // Theme 0's last stage is still locked.
            Assert.True(StageSelector.IsNextStageExists(-1));
            Assert.False(StageSelector.IsNextStageAvailable(-1));
            Assert.Equal("Stage_1_4", StageSelector.GetNextStageName(-1));
            Assert.True(StageSelector.IsNextStageAvailable(-1));
            Assert.Equal("Stage_1_3", StageSelector.GetNextStageName(-1));

            // Clearing Stage_1_3 raises the first entry to 3, which opens Stage_1_4.
            StageSelector.UnlockNextStage();
            Assert.Equal(new[] { 3, 2, 2, 1, 1 }, SaveFile());
            Assert.True(StageSelector.IsNextStageAvailable(1));
            // Clearing an earlier stage again keeps the progress.
            StageButtons(0)[0].onClick.Invoke();
            StageSelector.UnlockNextStage();
            Assert.Equal(new[] { 3, 2, 2, 1, 1 }, SaveFile());
            // At a theme's last stage the whole theme counts as cleared.
            StageButtons(0)[2].onClick.Invoke();
            // Moves on to Stage_1_4, so clearing sets the first entry to 4; after a title reload
            // all of theme 0 and three stages of theme 1 are open.
            StageSelector.GetNextStageName(1);
            StageSelector.UnlockNextStage();
            Assert.Equal(new[] { 4, 2, 2, 1, 1 }, SaveFile());
            Host.LoadScene(Scenes.TITLE);
            Host.Step();
            Assert.All(StageButtons(0), b => Assert.True(b.interactable));
            Assert.Equal(3, StageButtons(1).Count(b => b.interactable));

            // Theme 4's stage index 1 is Stage_5_2; its next stage, Stage_5_3, is the last, so
            // from there nothing follows and the name is null.
            ThemeButton(4).onClick.Invoke();
            StageButtons(4)[1].onClick.Invoke();
            Assert.Equal("Stage_5_3", StageSelector.GetNextStageName(1));
            Assert.False(StageSelector.IsNextStageExists(1));
            Assert.False(StageSelector.IsNextStageAvailable(1));
            Assert.Null(StageSelector.GetNextStageName(1));
        }
    }
}
