/*
 * Drives the title screen's theme carousel and per-theme stage grids, and keeps progress in static
 * fields so it persists across scene loads. The stage list comes from the "Stages/stages" XML
 * resource, and the cleared state comes from a binary file in persistentDataPath. Both are loaded
 * once. Gameplay code can then read and advance the current theme and stage after the title scene
 * is gone. clearedState holds, for each theme, the highest unlocked stage index; UnlockNextStage
 * raises it and writes it to disk and to the cloud. The UI is built by
 * InstantiateStageSelectWindow, which CompareAndApplyClearedStates calls when the window does not
 * exist yet. Update and OnButtonClicked snap the horizontal scroll to one theme card at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ShadowPlay.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;

namespace ShadowPlay
{
    public class StageSelector : MonoBehaviour
    {
        /// <summary>
        /// File name used both for the local save under persistentDataPath and for the cloud
        /// upload.
        /// </summary>
        public const string CLEARED_STATE_NAME = "clearedstate.bin";

        /// <summary>
        /// -1 means no theme or stage chosen. Being static, the indices survive scene reloads, so
        /// Awake can reopen the last theme, and GetNextStageName moves them during play.
        /// </summary>
        private static int themeIndex = -1;
        private static int stageIndex = -1;

        public TitleBehaviour titleBehaviour;

        public GameObject themePrefab;
        public GameObject stageSelectPrefab;

        public GameObject stageButtonPrefab;
        public GameObject stageButtonLockedPrefab;

        public HorizontalLayoutGroup contentLayoutGroup;
        public RectTransform scrollContent;
        public ScrollRect scrollRect;

        public Button leftButton;
        public Button rightButton;
        public Button playButton;
        public Button ThemeSelectCloseButton;

        public Canvas loadingCanvas;
        public Image loadingImage;

        /// <summary>
        /// Pixels of each neighbouring theme card left visible at the carousel edges;
        /// CalculatePaddingAndWidth derives spacing and padding from it.
        /// </summary>
        public int nextContentVisiblePixel = 60;
        /// <summary>
        /// Cards per second: MoveScroll divides the number of cards crossed by this, so at 0.5 one
        /// card takes 2 seconds.
        /// </summary>
        public float autoScrollSpeed = 0.5f;
        /// <summary>
        /// Fraction of a step a drag must pass beyond the selected card to snap to its neighbour;
        /// see the worked example in Update.
        /// </summary>
        public float percentToNext = 0.2f;

        /// <summary>
        /// Set at the end of InstantiateStageSelectWindow. WaitForInstantiate polls it, and
        /// CompareAndApplyClearedStates uses it to choose between building the window and reloading
        /// the title scene.
        /// </summary>
        [HideInInspector]
        public bool stageSelectInstantiated = false;

        /// <summary>
        /// Pairs of localization key and the Text that shows it; RefreshTexts rewrites them all on
        /// a language change.
        /// </summary>
        List<KeyValuePair<string, Text>> texts = new List<KeyValuePair<string, Text>>();

        /// <summary>
        /// One entry per XML theme in document order. The key is the theme key, used as background
        /// texture name and localization key. The value is the list of stage scene names.
        /// </summary>
        private static List<KeyValuePair<string, List<string>>> sceneList;
        /// <summary>
        /// Per theme, the 0-based index of the highest unlocked stage. It may equal the stage count
        /// once the theme's last stage is cleared.
        /// </summary>
        private static List<int> clearedState;

        private int _selected;
        /// <summary>
        /// Normalized scroll distance between adjacent cards, 1/(cards - 1); card n sits at n *
        /// step.
        /// </summary>
        private float step;

        private RectTransform leftButtonRect;
        private RectTransform rightButtonRect;

        private bool isScrollDragging = false;
        private Coroutine moveScroll;

        private OptionManager optionManager;
        private static XElement xml;

        /// <summary>
        /// The setter hides the left arrow on the first card and the right arrow on the last.
        /// </summary>
        private int Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                leftButton.gameObject.SetActive(value != 0);
                rightButton.gameObject.SetActive(value != scrollContent.childCount - 1);
            }
        }

        /// <summary>
        /// Falls back to "theme_1" when no theme has been chosen yet.
        /// </summary>
        public static string GetCurrentStageBackgroundName()
        {
            if (themeIndex < 0 || sceneList.Count <= themeIndex)
                return "theme_1";
            return sceneList[themeIndex].Key;
        }


        /// <summary>
        /// True when the neighbouring stage in direction dir exists and is unlocked. Crossing
        /// backwards into the previous theme needs that theme's cleared index to reach its last
        /// stage. Example: themeIndex 1, stageIndex 0, dir -1 checks clearedState[0] &gt;= stage
        /// count of theme 0 minus 1.
        /// </summary>
        public static bool IsNextStageAvailable(int dir)
        {
            if (sceneList == null || clearedState == null) return false;
            if (!IsNextStageExists(dir)) return false;

            // Unity's Mathf.Sign returns 1 for 0, so dir 0 is treated as forward and any magnitude
            // moves one stage.
            dir = (int)Mathf.Sign(dir);
            if (stageIndex + dir < 0 || sceneList[themeIndex].Value.Count <= stageIndex + dir)
            {
                var nextStageIndex = 0 < dir ? 0 : sceneList[themeIndex + dir].Value.Count - 1;
                if (clearedState[themeIndex + dir] < nextStageIndex) return false;
            }
            else
            {
                if (clearedState[themeIndex] < (stageIndex + dir)) return false;
            }
            return true;
        }

        /// <summary>
        /// False only when one step leaves the current theme's stages and would also leave the
        /// theme list.
        /// </summary>
        public static bool IsNextStageExists(int dir)
        {
            if (sceneList == null) return false;

            dir = (int)Mathf.Sign(dir);
            if (stageIndex + dir < 0 || sceneList[themeIndex].Value.Count <= stageIndex + dir)
            {
                if (themeIndex + dir < 0 || sceneList.Count <= themeIndex + dir)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Advances the static indices as a side effect, spilling into the next or previous theme.
        /// Example: theme 0 has 5 stages, stageIndex 4, dir 1: stageIndex becomes 5 and is out of
        /// range, so themeIndex becomes 1 and stageIndex 0.
        /// </summary>
        public static string GetNextStageName(int dir)
        {
            if (!IsNextStageExists(dir))
            {
                return null;
            }

            dir = (int)Mathf.Sign(dir);
            stageIndex += dir;
            if (stageIndex < 0 || sceneList[themeIndex].Value.Count <= stageIndex)
            {
                themeIndex += dir;
                stageIndex = 0 < dir ? 0 : sceneList[themeIndex].Value.Count - 1;
            }
            return sceneList[themeIndex].Value[stageIndex];
        }

        public static string GetCurrentStageName()
        {
            if (themeIndex < 0 || sceneList.Count <= themeIndex)
                return string.Empty;
            // Localized theme name plus the 1-based stage number, so stageIndex 2 shows as "<name>
            // - 3".
            return string.Format("{0} - {1}", LanguageManager.strings[sceneList[themeIndex].Key], stageIndex + 1);
        }

        public static void PlayCurrentThemeBGM()
        {
            // Themes map to BGM values starting at 1, so theme 0 plays value 1.
            SoundPlayer.PlayBGM((BGM)(themeIndex + 1));
        }

        /// <summary>
        /// Records clearing the current stage. When that stage is the theme's last, the theme's
        /// entry is set to the stage count and saved, and the target moves to stage 0 of the next
        /// theme. Example: theme 0 with 5 stages, stageIndex 4: clearedState[0] = 5, then theme 1
        /// stage 0 is targeted.
        /// </summary>
        public static void UnlockNextStage()
        {
            if (sceneList == null) return;

            int nextTheme = themeIndex;
            int nextStage = stageIndex + 1;

            // Progress is reported only when the cleared stage was at or past the unlock frontier,
            // that is on a first clear.
            if (clearedState[themeIndex] <= stageIndex)
                CloudSaveAndAchievement.SetAchievementProgress(themeIndex, stageIndex + 1);

            if (sceneList[themeIndex].Value.Count <= nextStage)
            {
                clearedState[themeIndex] = stageIndex + 1;
                SaveClearState(clearedState);
                nextTheme = themeIndex + 1;
                nextStage = 0;
            }

            // After the last theme there is nothing further to unlock; its count was already saved
            // above.
            if (sceneList.Count <= nextTheme)
            {
                return;
            }

            // Replaying an earlier stage never lowers the stored progress.
            if (nextStage < clearedState[nextTheme])
            {
                return;
            }

            clearedState[nextTheme] = nextStage;
            SaveClearState(clearedState);
            Debug.Log(string.Format("theme {0} stage {1} unlocked", nextTheme, nextStage));
        }

        /// <summary>
        /// Resends every theme's progress; skipped unless the local Social user is authenticated.
        /// </summary>
        public static void CheckAchievement()
        {
            if (!Social.localUser.authenticated) return;

            for (int i = 0; i < clearedState.Count; i++)
            {
                CloudSaveAndAchievement.SetAchievementProgress(i, clearedState[i]);
            }
        }

        /// <summary>
        /// Deletes the save file and rebuilds the default state from the XML. It then clears the
        /// selection and reloads the active scene so the UI is rebuilt from scratch.
        /// </summary>
        public static void ClearClearState()
        {
            if (File.Exists(Application.persistentDataPath + "/" + CLEARED_STATE_NAME))
                File.Delete(Application.persistentDataPath + "/" + CLEARED_STATE_NAME);

            clearedState = LoadClearState();

            themeIndex = -1;
            stageIndex = -1;

            SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex);
        }

        /// <summary>
        /// Without a save file, defaults come from the XML. Each theme starts at 0, raised to the
        /// index of its last stage carrying a tutorial attribute. Example: tutorials at stages 0
        /// and 1 give 1, so both are playable. Returns null if the XML has not been parsed yet,
        /// which is why Awake parses it first.
        /// </summary>
        private static List<int> LoadClearState()
        {
            List<int> state;
            if (!File.Exists(Application.persistentDataPath + "/" + CLEARED_STATE_NAME))
            {
                if (xml == null) return null;

                state = new List<int>();

                var themes = xml.Elements("theme");
                foreach (var theme in themes)
                {
                    state.Add(0);

                    int tutIndex = 0;

                    var stages = theme.Elements("stage");
                    foreach (var stage in stages)
                    {
                        // Later tutorial stages overwrite earlier ones, so the last one wins.
                        if (stage.Attribute("tutorial") != null) state[state.Count - 1] = tutIndex;
                        tutIndex++;
                    }
                }

                return state;
            }

            // With a save file, the stored list is used. It is padded with zeros when the XML now
            // has more themes, so indexing by theme stays in range.
            BinaryFormatter bf = new BinaryFormatter();
            using FileStream file = File.Open(Application.persistentDataPath + "/" + CLEARED_STATE_NAME, FileMode.Open);
            state = (List<int>)bf.Deserialize(file);
            file.Close();

            int themeCount = xml.Elements("theme").ToList().Count;
            if (state.Count < themeCount)
            {
                for (int i = state.Count; i < themeCount; i++)
                    state.Add(0);
            }

            return state;
        }

        /// <summary>
        /// Writes the list to the local file, then serializes it again into memory and uploads
        /// those bytes under the same name.
        /// </summary>
        private static void SaveClearState(List<int> state)
        {
            Debug.Log("Saving clear state...");

            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Create(Application.persistentDataPath + "/" + CLEARED_STATE_NAME);
            bf.Serialize(file, state);
            file.Close();

            MemoryStream stateStream = new MemoryStream();
            bf.Serialize(stateStream, state);
            CloudSaveAndAchievement.UploadFileToCloud(CLEARED_STATE_NAME, stateStream.ToArray());
            stateStream.Close();

            Debug.Log("Done saving clear state.");
        }

        /// <summary>
        /// Reads theme keys from the "key" attribute and stage scenes from the "scene" attribute in
        /// document order, so positions match clearedState and IsTutorialStage.
        /// </summary>
        private static List<KeyValuePair<string, List<string>>> LoadSceneListFromXML()
        {
            var sceneList = new List<KeyValuePair<string, List<string>>>();

            var themes = xml.Elements("theme");
            foreach (var theme in themes)
            {
                List<string> stages = new List<string>();
                foreach (var stage in theme.Elements("stage"))
                {
                    stages.Add(stage.Attribute("scene").Value);
                }
                string themeKey = theme.Attribute("key").Value;
                sceneList.Add(new KeyValuePair<string, List<string>>(themeKey, stages));
            }

            return sceneList;
        }

        /// <summary>
        /// Bounds-checks against sceneList, then walks the XML to the same theme and stage
        /// positions to test for a tutorial attribute.
        /// </summary>
        private static bool IsTutorialStage(int theme, int stage)
        {
            if (theme < 0 || sceneList.Count <= theme)
                return false;
            if (stage < 0 || sceneList[theme].Value.Count <= stage)
                return false;

            return xml.Elements("theme").ToList()[theme].Elements("stage").ToList()[stage].Attribute("tutorial") != null;
        }

        /// <summary>
        /// Order matters: the XML must be parsed before LoadClearState and LoadSceneListFromXML
        /// read it. Each static is filled only if still null, so they load once per run.
        /// </summary>
        private void Awake()
        {
            SoundPlayer.SetMuffle(false);
            SoundPlayer.PlayBGM(BGM.Title);

            EventManager.AddListener(EventType.LanguageChange, RefreshTexts);

            optionManager = GameObject.FindWithTag("ui").GetComponent<OptionManager>();

            if (xml == null)
            {
                xml = XElement.Parse(Resources.Load<TextAsset>("Stages/stages").text);
            }

            if (clearedState == null)
            {
                clearedState = LoadClearState();
            }

            if (sceneList == null)
            {
                sceneList = LoadSceneListFromXML();
            }

            // A theme is already chosen, meaning the player returned from a stage, so the
            // stage-select canvas is shown and the play button is triggered to reopen the
            // selection.
            if (-1 < themeIndex)
            {
                scrollRect.transform.parent.GetComponent<Canvas>().enabled = true;
                playButton.onClick.Invoke();
            }

            // Shows the loading spinner until the window has been built.
            StartCoroutine(WaitForInstantiate());
        }

        /// <summary>
        /// Rects are cached for the arrow-button hit test in Update.
        /// </summary>
        private void Start()
        {
            leftButtonRect = leftButton.GetComponent<RectTransform>();
            rightButtonRect = rightButton.GetComponent<RectTransform>();
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Mouse0))
            {
                // A press on either arrow button is left to the button; any other press starts a
                // drag and cancels a running auto-scroll.
                if (!leftButtonRect.rect.Contains(leftButtonRect.InverseTransformPoint(Input.mousePosition)))
                    if (!rightButtonRect.rect.Contains(rightButtonRect.InverseTransformPoint(Input.mousePosition)))
                    {
                        if (moveScroll != null)
                        {
                            StopCoroutine(moveScroll);
                        }
                        isScrollDragging = true;
                    }
            }
            if (Input.GetKeyUp(KeyCode.Mouse0) && isScrollDragging)
            {
                // The offset moves the rounding threshold from half a step to percentToNext.
                // Example: step 0.25, percentToNext 0.2, Selected 1 at 0.25. Releasing at 0.31
                // gives offset +0.075 and (0.31+0.125+0.075)/0.25 = 2.04, so card 2. Releasing at
                // 0.29 gives 1.96, so card 1.
                float direction = Mathf.Sign(scrollRect.horizontalNormalizedPosition - Selected * step) * (step * 0.5f - step * percentToNext);
                Selected = Mathf.Clamp((int)((scrollRect.horizontalNormalizedPosition + step / 2 + direction) / step), 0, scrollContent.childCount - 1);
                moveScroll = StartCoroutine(MoveScroll(scrollRect.horizontalNormalizedPosition, Selected * step));
                isScrollDragging = false;
            }
        }

        /// <summary>
        /// The scroll target is computed from Selected before it is moved, and both use the same
        /// signed unit step.
        /// </summary>
        public void OnButtonClicked(int dir)
        {
            if (moveScroll != null)
            {
                StopCoroutine(moveScroll);
            }
            moveScroll = StartCoroutine(MoveScroll(scrollRect.horizontalNormalizedPosition, (Selected + Mathf.Sign(dir)) * step));
            Selected += (int)Mathf.Sign(dir);
        }

        /// <summary>
        /// Sizes the carousel from the canvas reference width and the first card's width. Example:
        /// canvas 1920, card 1000, 60 visible pixels: spacing = (1920-1000-120)/4 = 200, padding =
        /// 920/2 - 200 = 260, and content width = 1400 * cards + 520.
        /// </summary>
        public void CalculatePaddingAndWidth()
        {
            int canvasWidth = (int)GameObject.FindWithTag("ui").GetComponent<CanvasScaler>().referenceResolution.x;
            float width = scrollContent.GetChild(0).GetComponent<RectTransform>().rect.width;
            int cnt = scrollContent.childCount;

            float spacing = (canvasWidth - width - 2 * nextContentVisiblePixel) / 4f;
            contentLayoutGroup.padding.left = contentLayoutGroup.padding.right = (int)((canvasWidth - width) / 2 - spacing);
            scrollContent.sizeDelta = new Vector2((width + 2 * spacing) * cnt + 2 * contentLayoutGroup.padding.right, scrollContent.sizeDelta.y);

            step = 1f / (scrollContent.childCount - 1);
            // Scrolls straight to the last chosen theme, or to the first card when none was
            // chosen.
            Selected = themeIndex < 0 ? 0 : themeIndex;
            scrollRect.horizontalNormalizedPosition = Selected * step;
        }

        /// <summary>
        /// Merges local and cloud progress per theme by taking the larger value; the longer list
        /// supplies extra entries. Example: local [3,0] and cloud [2,1,0] give [3,1,0]. When the
        /// cloud added or raised anything, the result replaces and saves local state, and a built
        /// window is rebuilt by reloading the title scene.
        /// </summary>
        public void CompareAndApplyClearedStates(List<int> compareTo)
        {
            Debug.Log("comparing cleared states...");

            bool isLocalStatesLegacy = false;
            int[] finalState = new int[Mathf.Max(clearedState.Count, compareTo.Count)];

            for (int i = 0; i < finalState.Length; i++)
            {
                if (clearedState.Count <= i)
                {
                    finalState[i] = compareTo[i];
                    isLocalStatesLegacy = true;
                }
                else if (compareTo.Count <= i)
                {
                    finalState[i] = clearedState[i];
                }
                else if (clearedState[i] < compareTo[i])
                {
                    finalState[i] = compareTo[i];
                    isLocalStatesLegacy = true;
                }
                else
                {
                    finalState[i] = clearedState[i];
                }
            }

            Debug.Log(string.Format("current clearedState is: {0}", string.Join(", ", clearedState.ToArray())));
            Debug.Log(string.Format("cloud cleraedState is: {0}", string.Join(", ", compareTo.ToArray())));
            Debug.Log(string.Format("final clearedState is: {0}", string.Join(", ", finalState)));

            if (isLocalStatesLegacy)
            {
                Debug.Log("setting local clearedstate to cloud's");
                clearedState = new List<int>(finalState);
                SaveClearState(clearedState);
                if (stageSelectInstantiated)
                {
                    SceneManager.LoadSceneAsync("Title(Maybe)");
                }
            }

            if (!stageSelectInstantiated)
            {
                InstantiateStageSelectWindow();
            }

            Debug.Log("Done comparing clearedstates");
        }

        /// <summary>
        /// For each theme, builds a stage-select panel with playable buttons for stages 0 to
        /// clearedState and locked buttons for the rest. It also adds a carousel card that opens
        /// the panel and records themeIndex.
        /// </summary>
        public void InstantiateStageSelectWindow()
        {
            Debug.Log("instantiating stage select window...");
            int themeCounter = 0;
            foreach (var pair in sceneList)
            {
                var background = Resources.Load<Texture>("Background/" + pair.Key);
                
                var stageSelect = Instantiate(stageSelectPrefab, scrollRect.transform.parent);
                stageSelect.GetComponentInChildren<RawImage>().texture = background;

                var stageSelectClose = stageSelect.GetComponentInChildren<Button>();
                stageSelectClose.onClick.AddListener(optionManager.OnAnyButtonClicked);
                stageSelectClose.onClick.AddListener(()=> { 
                    optionManager.SetCancelButton(ThemeSelectCloseButton.gameObject);
                });


                var grid = stageSelect.GetComponentInChildren<GridLayoutGroup>();

                texts.Add(new KeyValuePair<string, Text>(pair.Key, stageSelect.GetComponentInChildren<Text>()));

                // The bound is inclusive because the entry is the highest unlocked index. When it
                // reaches or passes the stage count, the loop stops and the entry is set to that
                // count.
                for (int i = 0; i <= clearedState[themeCounter]; i++)
                {
                    if (i >= pair.Value.Count)
                    {
                        clearedState[themeCounter] = i;
                        break;
                    }
                    var stageButton = Instantiate(stageButtonPrefab, grid.transform);
                    // A "T" prefix marks tutorial stages, followed by the 1-based number.
                    stageButton.GetComponentInChildren<Text>().text = (IsTutorialStage(themeCounter, i)? "T" : string.Empty) + (i + 1).ToString();

                    // Copied into a local so each click handler captures its own stage index
                    // rather than the loop variable.
                    int selectedStage = i;
                    var stageButtonOnClick = stageButton.GetComponent<Button>();
                    stageButtonOnClick.onClick.AddListener(() =>
                    {
                        StartCoroutine(titleBehaviour.LoadGame(pair.Value[selectedStage]));
                        // Recorded so GetNextStageName and the other static queries know the
                        // current stage during play.
                        stageIndex = selectedStage;
                    });
                    stageButtonOnClick.onClick.AddListener(optionManager.OnAnyButtonClicked);
                }

                // Starts after the last unlocked stage; when the whole theme is cleared the count
                // equals the stage count and no locked buttons are made.
                for (int i = clearedState[themeCounter] + 1; i < pair.Value.Count; i++)
                {
                    var stageButton = Instantiate(stageButtonLockedPrefab, grid.transform);
                    stageButton.GetComponent<Button>().interactable = false;
                }

                // Only the current theme's panel stays open, which is the one reopened after
                // returning from a stage.
                if (themeIndex != themeCounter)
                {
                    stageSelect.SetActive(false);
                }

                var themeButton = Instantiate(themePrefab, contentLayoutGroup.transform);
                themeButton.GetComponent<RawImage>().texture = background;
                texts.Add(new KeyValuePair<string, Text>(pair.Key, themeButton.GetComponentInChildren<Text>()));

                int selectedTheme = themeCounter;
                var themeSelectOnClick = themeButton.GetComponent<Button>();
                themeSelectOnClick.onClick.AddListener(() =>
                {
                    stageSelect.SetActive(true);
                    themeIndex = selectedTheme;
                    optionManager.SetCancelButton(stageSelectClose.gameObject);
                });
                themeSelectOnClick.onClick.AddListener(optionManager.OnAnyButtonClicked);

                themeCounter++;

                // Card height plus twice its first child's height. If that exceeds the scroll
                // area, the card is scaled down uniformly to fit: an area of 600 and content of
                // 800 give a scale of 0.75.
                float contentHeight = themeButton.GetComponent<RectTransform>().rect.size.y + 2 * themeButton.transform.GetChild(0).GetComponent<RectTransform>().rect.size.y;
                if (scrollContent.rect.size.y < contentHeight)
                {
                    themeButton.transform.localScale = Vector3.one * (scrollContent.rect.size.y / contentHeight);
                }
            }

            // Padding needs the cards to exist, and the new Text entries are filled in the current
            // language.
            CalculatePaddingAndWidth();
            RefreshTexts(EventType.LanguageChange);

            stageSelectInstantiated = true;
            Debug.Log("Done instantiating stage select window.");
        }

        /// <summary>
        /// Duration is proportional to the cards crossed, and SmoothStep eases in and out. The
        /// final assignment lands exactly on end; when start equals end the duration is 0 and only
        /// that runs.
        /// </summary>
        private IEnumerator MoveScroll(float start, float end)
        {

            float startTime = Time.time;
            float duration = Mathf.Abs(end - start) * (scrollContent.childCount - 1) / autoScrollSpeed;
            while (startTime + duration > Time.time)
            {
                scrollRect.horizontalNormalizedPosition = Mathf.SmoothStep(start, end, (Time.time - startTime) / duration);
                yield return new WaitForEndOfFrame();
            }
            scrollRect.horizontalNormalizedPosition = end;
        }

        private IEnumerator WaitForInstantiate()
        {
            loadingCanvas.enabled = true;
            while (!stageSelectInstantiated)
            {
                // Spins the loading image 180 degrees per second clockwise until the window
                // exists.
                loadingImage.rectTransform.Rotate(0, 0, -180 * Time.deltaTime);
                yield return new WaitForEndOfFrame();
            }
            loadingCanvas.enabled = false;
        }

        /// <summary>
        /// Handler for LanguageChange events; rewrites every registered Text from its key.
        /// </summary>
        private void RefreshTexts(EventType eventType, Component sender = null, params object[] param)
        {
            foreach (var pair in texts)
            {
                pair.Value.text = LanguageManager.strings[pair.Key];
            }
        }
    }
}
