// The host's part: the two scenes and the prefabs that Unity's asset files would hold, built in code with the
// objects, tags, layers and fields that the scripts look up, and the buttons wired to their handlers.
using System;
using System.Linq;
using System.Xml.Linq;
using ShadowPlay.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ShadowPlay.Example
{
    /// <summary>
    /// Every scene is a builder method handed to Host, and every Resources prefab is a factory
    /// passed through Host.BuildPrefab; Main calls Register before it loads TITLE.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Scene names, used as the keys given to Host.RegisterScene and Host.LoadScene.
        /// </summary>
        public const string TITLE = "Title(Maybe)", STAGE = "Stage";
        /// <summary>
        /// 2 is Unity's built-in Ignore Raycast layer, the one LightsourcesManager looks up by
        /// name; objects put there are left out of its platform list and out of Physics2D raycasts
        /// that use the default mask.
        /// </summary>
        const int IGNORE_RAYCAST = 2, LIGHTSOURCE = 8;

        // Registers both scenes, in build order, and every prefab that Resources.Load asks for.
        public static void Register()
        {
            Host.RegisterScene(TITLE, BuildTitle);
            Host.RegisterScene(STAGE, BuildStage);
            // Registered under "Prefabs/" to match ResourcesCacher's "Prefabs/" plus the
            // PrefabType name, so GetResource(PrefabType.LineToArcPathCenter) finds it.
            Host.RegisterPrefab("Prefabs/LineToArcPathCenter", Host.BuildPrefab(() => Make("LineToArcPathCenter", null, typeof(LineRenderer))));
            // stages.xml holds theme elements, each with stage elements; a stage's scene attribute
            // names its prefab, and its optional tutorial attribute names a tutorial class.
            var xml = XElement.Parse(Resources.Load<TextAsset>("Stages/stages").text);
            // Only stage elements that sit directly under a theme child of the root are read; any
            // other stage element is ignored.
            foreach (var stage in xml.Elements("theme").SelectMany(t => t.Elements("stage")))
            {
                // A stage without a scene attribute throws here, since Attribute returns null for
                // it.
                string scene = stage.Attribute("scene").Value;
                // The explicit string cast turns a missing tutorial attribute into null, which
                // BuildStagePrefab takes as no tutorial; scene and stage are fresh on each
                // iteration, so each factory keeps its own.
                Host.RegisterPrefab("Stages/" + scene, Host.BuildPrefab(() => BuildStagePrefab(scene, (string)stage.Attribute("tutorial"))));
            }
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps the new object's local values as given; a
        /// null parent leaves the object at the scene root.
        /// </summary>
        static GameObject Make(string name, Transform parent, params Type[] types)
        {
            var go = new GameObject(name, types);
            go.transform.SetParent(parent, false);
            return go;
        }
        /// <summary>
        /// Places the object at (x, y) relative to its parent, with z 0.
        /// </summary>
        static GameObject Make(string name, Transform parent, float x, float y, params Type[] types)
        {
            var go = Make(name, parent, types);
            go.transform.localPosition = new Vector3(x, y);
            return go;
        }
        // A UI object: a RectTransform of the given size.
        static GameObject UI(string name, Transform parent, float width, float height, params Type[] types)
        {
            // RectTransform comes first among the types so that the object's transform is a
            // RectTransform, which the cast that follows relies on.
            var go = Make(name, parent, new[] { typeof(RectTransform) }.Concat(types).ToArray());
            ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
            return go;
        }
        /// <summary>
        /// A 200 x 80 button whose child label shows the button's own name.
        /// </summary>
        static Button Button(string name, Transform parent, OptionManager options, UnityAction onClick, params Type[] types)
        {
            var button = UI(name, parent, 200, 80, new[] { typeof(Button) }.Concat(types).ToArray()).GetComponent<Button>();
            UI("label", button.transform, 200, 80, typeof(Text)).GetComponent<Text>().text = name;
            // The handler is added before the click sound, so it runs first on a click; a null
            // handler or null options leaves that listener out, as the stage button prefab does.
            if (onClick != null) button.onClick.AddListener(onClick);
            if (options != null) button.onClick.AddListener(options.OnAnyButtonClicked);
            return button;
        }
        // A shadow-casting platform: the default unit square of a PolygonCollider2D, scaled.
        static GameObject Platform(string name, Transform parent, float x, float y, float width, float height)
        {
            var go = Make(name, parent, x, y, typeof(PolygonCollider2D));
            // Scale sets the size: if the default shape is the unit square around the origin,
            // Platform("platform", root, 0, -1.75f, 2, 0.5f) spans x -1 to 1 and y -2 to -1.5.
            go.transform.localScale = new Vector3(width, height, 1);
            return go;
        }
        // Four walls just outside a rectangle, so that every ray of a light meets something.
        static void Frame(Transform parent, float halfWidth, float halfHeight)
        {
            // Each wall is 0.5 thick and centred 0.25 past the edge, so its inner face lies on the
            // edge, and the extra 1 in length closes the corners; for the stage's Frame(8, 4.5)
            // the top wall spans x -8.5 to 8.5 and y 4.5 to 5.
            Platform("wallTop", parent, 0, halfHeight + 0.25f, 2 * halfWidth + 1, 0.5f);
            Platform("wallBottom", parent, 0, -halfHeight - 0.25f, 2 * halfWidth + 1, 0.5f);
            Platform("wallLeft", parent, -halfWidth - 0.25f, 0, 0.5f, 2 * halfHeight + 1);
            Platform("wallRight", parent, halfWidth + 0.25f, 0, 0.5f, 2 * halfHeight + 1);
        }
        // A light source: a parent tagged "lightsource" holding the light mesh, the source and its outline arc.
        static Lightsource Light(Transform parent, float x, float y, bool limitAngle, Path path)
        {
            // The tag goes on the parent, which holds the light mesh, while the Lightsource sits
            // on its child; callers get that Lightsource back.
            var group = Make("light", parent, typeof(MeshFilter), typeof(MeshRenderer));
            group.tag = "lightsource";
            var source = Make("source", group.transform, x, y, typeof(Lightsource), typeof(SpriteRenderer), typeof(CircleCollider2D));
            // Only the source gets the LIGHTSOURCE layer; its outline child keeps the default
            // layer.
            source.layer = LIGHTSOURCE;
            Make("outline", source.transform, typeof(LightsourceLine));
            var light = source.GetComponent<Lightsource>();
            light.limitAngle = limitAngle;
            light.angle = 30f;
            // A null path, as in the title scene, leaves the light unattached.
            light.attachedTo = path;
            return light;
        }
        /// <summary>
        /// Flips the panel's Canvas; the option and credit panels start hidden, so the first click
        /// shows them.
        /// </summary>
        static void Toggle(GameObject panel) => panel.GetComponent<Canvas>().enabled = !panel.GetComponent<Canvas>().enabled;
        /// <summary>
        /// Both scenes get these buttons; each one passes a file name under Languages/ and also
        /// plays the click sound through options.
        /// </summary>
        static void Option(Transform parent, OptionManager options)
        {
            Button("English", parent, options, () => options.OnLanguageButtonClicked("English"));
            Button("Korean", parent, options, () => options.OnLanguageButtonClicked("Korean"));
        }

        static void BuildTitle()
        {
            // Tagged MainCamera so that Camera.main finds it; the title scene has no cameras group
            // and no bound.
            Make("Main Camera", null, 0, 0, typeof(Camera)).tag = "MainCamera";
            // A 17.8 x 10 frame.
            Frame(null, 8.9f, 5f);
            // No object in this scene is tagged bound, so LightsourcesManager's LateUpdate returns
            // before it builds any shadow collider here.
            Make("lightsourcesManager", null, typeof(LightsourcesManager));
            // A light at (-5, 3), with no angle limit and no path.
            Light(null, -5, 3, false, null);
            // The title's collider is an ordinary 6 x 1.5 platform, so it casts a shadow from that
            // light; the three empty objects after it only mark positions for TitleBehaviour.
            var titleCollider = Platform("titleCollider", null, 0, 0, 6, 1.5f);
            var titleText = Make("titleText", null, 0, 0.2f);
            var titleStart = Make("titleStart", null, 0, 0);
            var titleEnd = Make("titleEnd", null, 0, 3);

            // The reference resolution equals the root's 1920 x 1080 size; the ui tag lets scripts
            // find this root in either scene.
            var ui = UI("ui", null, 1920, 1080, typeof(OptionManager), typeof(CanvasScaler));
            ui.tag = "ui";
            var options = ui.GetComponent<OptionManager>();
            ui.GetComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
            var cover = UI("cover", ui.transform, 1920, 1080, typeof(Image)).GetComponent<Image>();
            var optionPanel = UI("options", ui.transform, 600, 400, typeof(Canvas));
            Option(optionPanel.transform, options);
            Button("resetProgress", optionPanel.transform, options, StageSelector.ClearClearState);
            var credit = UI("credit", ui.transform, 600, 400, typeof(Canvas));
            UI("text", credit.transform, 600, 400, typeof(Text));
            // Both panels start hidden; the option and credit buttons toggle them.
            optionPanel.GetComponent<Canvas>().enabled = credit.GetComponent<Canvas>().enabled = false;

            // Stays hidden until play is pressed.
            var themeSelect = UI("themeSelect", ui.transform, 1920, 1080, typeof(Canvas));
            themeSelect.GetComponent<Canvas>().enabled = false;
            var scroll = UI("scroll", themeSelect.transform, 1920, 700, typeof(ScrollRect)).GetComponent<ScrollRect>();
            var content = UI("content", scroll.transform, 1920, 700, typeof(HorizontalLayoutGroup));
            // The same content transform serves as the ScrollRect's content and as StageSelector's
            // scrollContent.
            scroll.content = (RectTransform)content.transform;
            var loading = UI("loading", ui.transform, 1920, 1080, typeof(Canvas));
            var loadingImage = UI("spinner", loading.transform, 100, 100, typeof(Image)).GetComponent<Image>();

            // One object carries three components and is tagged manager, as the stage scene's
            // manager is.
            var manager = Make("manager", null, typeof(StageSelector), typeof(CloudSaveAndAchievement), typeof(TitleBehaviour));
            manager.tag = "manager";
            var selector = manager.GetComponent<StageSelector>();
            var title = manager.GetComponent<TitleBehaviour>();
            var cloud = manager.GetComponent<CloudSaveAndAchievement>();

            // close is built before play because play's handler uses it; close hides the theme
            // select.
            var close = Button("close", themeSelect.transform, options, () => themeSelect.GetComponent<Canvas>().enabled = false);
            var play = Button("play", ui.transform, options, () =>
            {
                themeSelect.GetComponent<Canvas>().enabled = true;
                // From then on, Escape presses close.
                options.SetCancelButton(close.gameObject);
            });
            title.titleCollider = titleCollider.transform;
            title.titleText = titleText.transform;
            title.titleStartTransform = titleStart.transform;
            title.titleEndTransform = titleEnd.transform;
            title.stageChangeSprite = cover;
            title.options = optionPanel;
            title.credit = credit;
            // In order: play, option, credit, exit.
            title.buttons = new[]
            {
                play,
                Button("option", ui.transform, options, () => Toggle(optionPanel)),
                Button("credit", ui.transform, options, () => Toggle(credit)),
                Button("exit", ui.transform, options, title.OnExitClicked)
            };

            selector.titleBehaviour = title;
            // An 800 x 500 button with a picture and an 800 x 80 text child.
            selector.themePrefab = Host.BuildPrefab(() =>
            {
                var theme = UI("theme", null, 800, 500, typeof(Button), typeof(RawImage));
                UI("label", theme.transform, 800, 80, typeof(Text));
                return theme;
            });
            selector.stageSelectPrefab = Host.BuildPrefab(() =>
            {
                // The window root is a bare RectTransform; its children are the background, a
                // close button, a title and the grid.
                var window = UI("stageSelect", null, 1600, 900);
                UI("background", window.transform, 1600, 900, typeof(RawImage));
                UI("close", window.transform, 80, 80, typeof(Button));
                UI("title", window.transform, 800, 80, typeof(Text));
                UI("grid", window.transform, 1400, 600, typeof(GridLayoutGroup));
                return window;
            });
            // Built without options or a handler, so it gets no click sound or listener here, and
            // its label reads stage.
            selector.stageButtonPrefab = Host.BuildPrefab(() => Button("stage", null, null, null).gameObject);
            // A plain button with no label and no listener.
            selector.stageButtonLockedPrefab = Host.BuildPrefab(() => UI("locked", null, 200, 80, typeof(Button)));
            selector.contentLayoutGroup = content.GetComponent<HorizontalLayoutGroup>();
            selector.scrollContent = (RectTransform)content.transform;
            selector.scrollRect = scroll;
            // -1 and 1 are passed to StageSelector.OnButtonClicked as the direction.
            selector.leftButton = Button("left", themeSelect.transform, options, () => selector.OnButtonClicked(-1));
            selector.rightButton = Button("right", themeSelect.transform, options, () => selector.OnButtonClicked(1));
            selector.leftButton.transform.localPosition = new Vector3(100, 540);
            selector.rightButton.transform.localPosition = new Vector3(1820, 540);
            selector.playButton = play;
            // The same close button that play makes the Escape target.
            selector.ThemeSelectCloseButton = close;
            selector.loadingCanvas = loading.GetComponent<Canvas>();
            selector.loadingImage = loadingImage;

            // These two get the click sound only; no handler is added here.
            cloud.googlePlayButton = Button("googlePlay", ui.transform, options, null);
            cloud.googleAchievementButton = Button("achievements", ui.transform, options, null);
        }

        static void BuildStage()
        {
            // GameManager and LightsourcesManager share the object tagged manager.
            var manager = Make("manager", null, typeof(GameManager), typeof(LightsourcesManager));
            manager.tag = "manager";
            manager.GetComponent<GameManager>().pauseCnt = 2;

            // LightsourcesManager turns this box into the shadow, less the lit area: 16 x 9 at the
            // origin gives Clipper points from (-8000, -4500) to (8000, 4500) at an accuracy of
            // 1000.
            var bound = Make("bound", null, typeof(BoxCollider2D), typeof(LineRenderer));
            bound.tag = "bound";
            bound.layer = IGNORE_RAYCAST;
            bound.GetComponent<BoxCollider2D>().size = new Vector2(16, 9);
            bound.GetComponent<LineRenderer>().positionCount = 4;

            // Both cameras sit under one group that carries CameraMovement; the second camera is
            // tagged bloomCamera.
            var cameras = Make("cameras", null, 0, 0, typeof(CameraMovement));
            cameras.tag = "cameras";
            Make("Main Camera", cameras.transform, 0, 0, typeof(Camera)).tag = "MainCamera";
            Make("bloomCamera", cameras.transform, 0, 0, typeof(Camera)).tag = "bloomCamera";
            var movement = cameras.GetComponent<CameraMovement>();
            movement.backgroundPrefab = Host.BuildPrefab(() => Make("Background", null, typeof(RawImage), typeof(Canvas)));
            movement.darkBackgroundMat = new Material { name = "dark" };

            // The stage's ui root carries GameUIManager with OptionManager, and the GameUIManager
            // fields below are wired one by one.
            var ui = UI("ui", null, 1920, 1080, typeof(GameUIManager), typeof(OptionManager), typeof(CanvasScaler));
            ui.tag = "ui";
            var uiManager = ui.GetComponent<GameUIManager>();
            var options = ui.GetComponent<OptionManager>();
            ui.GetComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
            uiManager.stageChangeSprite = UI("cover", ui.transform, 1920, 1080, typeof(Image)).GetComponent<Image>();
            uiManager.cntWhite = UI("cntWhite", ui.transform, 100, 100, typeof(Image)).GetComponent<Image>();
            uiManager.cntGray = UI("cntGray", ui.transform, 100, 100, typeof(Image)).GetComponent<Image>();
            // Pause and play both call OnPhysicsButtonClicked; GameUIManager is given their Image
            // components, which are added alongside each Button.
            uiManager.pausePhysics = Button("pause", ui.transform, options, uiManager.OnPhysicsButtonClicked, typeof(Image)).GetComponent<Image>();
            uiManager.playPhysics = Button("play", ui.transform, options, uiManager.OnPhysicsButtonClicked, typeof(Image)).GetComponent<Image>();
            uiManager.option = Button("option", ui.transform, options, uiManager.OnOptionClicked, typeof(Image)).GetComponent<Image>();
            uiManager.stageName = UI("stageName", ui.transform, 600, 80, typeof(Text)).GetComponent<Text>();
            // Tagged infoText and given an Animation; its Text becomes the tutorial text area.
            var info = UI("infoText", ui.transform, 1200, 200, typeof(Text), typeof(Animation));
            info.tag = "infoText";
            uiManager.TutorialTextArea = info.GetComponent<Text>();

            // The menu canvas is GameUIManager's pauseUI, holding the close, next, prev, exit and
            // reset buttons and the language buttons.
            var menu = UI("menu", ui.transform, 800, 800, typeof(Canvas));
            uiManager.pauseUI = menu.GetComponent<Canvas>();
            Button("close", menu.transform, options, uiManager.OnOptionCloseClicked);
            // 1 and -1 pick the next and the previous stage.
            uiManager.nextStage = Button("next", menu.transform, options, () => uiManager.OnLoadOtherStageClicked(1));
            uiManager.prevStage = Button("prev", menu.transform, options, () => uiManager.OnLoadOtherStageClicked(-1));
            Button("exit", menu.transform, options, uiManager.OnExitStageClicked);
            Button("reset", menu.transform, options, uiManager.OnResetStageClicked);
            Option(menu.transform, options);
        }

        // A stage: walls around the 16 x 9 bound, a ball resting on a platform under a light source that moves on
        // an arc above it, two stars, a gravity changer, a jumppad, a switch with its wall, and the tutorial if any.
        static GameObject BuildStagePrefab(string scene, string tutorial)
        {
            // The root takes the scene name; everything below is placed relative to it.
            var root = Make(scene, null);
            // Frame(8, 4.5) lines the inside of the stage scene's 16 x 9 bound, which is centred
            // on the origin.
            Frame(root.transform, 8f, 4.5f);
            Platform("platform", root.transform, 0, -1.75f, 2, 0.5f);

            // The ball at y -1 sits above the platform's top at -1.5; its Ignore Raycast layer
            // keeps it out of the platform list.
            var ball = Make("ball", root.transform, 0, -1, typeof(Ball), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(SpriteRenderer), typeof(ParticleSystem));
            ball.tag = "ball";
            ball.layer = IGNORE_RAYCAST;
            Make("highlight", ball.transform, typeof(LineRenderer));

            // The path at (0, 1) is turned 90 degrees about z, and the light starts at (0, 4),
            // three units above it, with its angle limited.
            var path = Make("path", root.transform, 0, 1, typeof(ArcPath));
            path.transform.localRotation = Quaternion.Euler(0, 0, 90);
            Make("center", path.transform, typeof(SpriteRenderer));
            Light(root.transform, 0, 4, true, path.GetComponent<ArcPath>());

            foreach (var x in new[] { -3f, 3f })
            {
                // Two stars at x -3 and 3, one unit above the bound's bottom edge at -4.5.
                var star = Make("star", root.transform, x, -3.5f, typeof(Star), typeof(SpriteRenderer), typeof(ParticleSystem));
                star.tag = "star";
                star.layer = IGNORE_RAYCAST;
            }
            // The gravity changer, jumppad and switch are on Ignore Raycast too; the wall is not,
            // so it is a platform that casts shadows.
            Make("gravityChanger", root.transform, 4.5f, -1, typeof(GravityChanger), typeof(Animator)).layer = IGNORE_RAYCAST;
            Make("jumppad", root.transform, -5, -4, typeof(Jumppad), typeof(BoxCollider2D)).layer = IGNORE_RAYCAST;

            // A 0.4 x 4 wall at (6.5, -2.5) reaches from the floor at -4.5 up to -0.5; its
            // PolygonCollider2D is the one the switch is given.
            var wall = Platform("wall", root.transform, 6.5f, -2.5f, 0.4f, 4);
            var line = Make("line", wall.transform, typeof(LineRenderer));
            line.GetComponent<LineRenderer>().positionCount = 4;
            Make("sprite", line.transform, typeof(SpriteRenderer));
            var button = Make("switch", root.transform, -6.5f, -4, typeof(Switch), typeof(Animation), typeof(SpriteRenderer), typeof(CircleCollider2D));
            button.layer = IGNORE_RAYCAST;
            Make("enabled", button.transform, typeof(SpriteRenderer));
            button.GetComponent<Switch>().attachedWalls = new[] { wall.GetComponent<PolygonCollider2D>() };

            if (tutorial != null)
                Make("tutorial", root.transform, typeof(Tutorial.Tutorial).Assembly.GetType("ShadowPlay.Tutorial." + tutorial));
            return root;
        }
    }
}
