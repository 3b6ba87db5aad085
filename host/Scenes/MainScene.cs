// SCN_Main: GameManager with its six controllers on the root objects Level, AI, UI, Player, Cameras
// and Audio, everything their Init reads, seven checkpoints, and the project's layers and tags.
// The level is a row of rooms (y = 0) leading east and a row below (y = -26) leading back west;
// MainScene.Level.cs lays it out, MainScene.Audio.cs builds the sound. Other parts of the scene
// (creatures, props) are added by implementing the partial hooks at the end of Build.
using Cinemachine;
using UnityEngine;
using UnityEngine.Experimental.U2D.IK;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static Host.Scenes.SceneBuilder;

namespace Host.Scenes
{
    public static partial class MainScene
    {
        // The project's layers; Dead meets nothing, AudioZone (music and ambience zones) only Player.
        public const int EnvironmentLayer = 8, DeadLayer = 9, VobbleBodyLayer = 10, PlayerLayer = 11, AudioZoneLayer = 12;
        public const int EnvironmentMask = 1 << EnvironmentLayer;

        public static GameManager Manager { get; private set; }
        public static LevelController Level { get; private set; }
        public static AIController AI { get; private set; }
        public static UIController UI { get; private set; }
        public static PlayerController Player { get; private set; }
        public static CameraController Cameras { get; private set; }
        public static AudioController Audio { get; private set; }

        public static void Build()
        {
            // Made first so that GameManager updates before the UI's menus, as the pause menu needs.
            GameObject manager = Make("GameManager");
            RegisterLayers();
            MakeMixers();
            Level = BuildLevel();
            AI = BuildAI();
            Player = BuildPlayer();
            UI = BuildUI();
            Cameras = BuildCameras(Player.transform);
            Audio = BuildAudio();
            Manager = Add<GameManager>(manager, "_startFromCheckpoint", false, "_checkpoinNum", 0,
                "_levelController", Level, "_aiController", AI, "_uiController", UI,
                "_playerController", Player, "_cameraController", Cameras, "_audioController", Audio,
                "_checkpoints", BuildCheckpoints());
            BuildPaths();
            AddEnemies();
            AddProps();
            BuildEnding();
        }

        /// <summary>Hooks for the creatures (under AI) and the props (under Level) of later parts.</summary>
        static partial void AddEnemies();
        static partial void AddProps();

        static void RegisterLayers()
        {
            Layers.Register("Environment", EnvironmentLayer);
            Layers.Register("Dead", DeadLayer);
            Layers.Register("VobbleBody", VobbleBodyLayer);
            Layers.Register("Player", PlayerLayer);
            Layers.Register("AudioZone", AudioZoneLayer);
            for (int i = 0; i < 32; i++)
            {
                Physics2D.IgnoreLayerCollision(DeadLayer, i);
                if (i != PlayerLayer) Physics2D.IgnoreLayerCollision(AudioZoneLayer, i);
            }
            // A vobble's chained segments overlap and must not push each other apart.
            Physics2D.IgnoreLayerCollision(VobbleBodyLayer, VobbleBodyLayer);
        }

        /// <summary>Checkpoint i is where a run restarts once GameStats.CheckpointID is i.</summary>
        static Transform[] BuildCheckpoints()
        {
            Transform root = Make("Checkpoints").transform;
            Vector2[] at = { new(22, 0), new(52, 0), new(82, 0), new(96, 6), new(42.5f, -26), new(8, -26), new(-22, -26) };
            var points = new Transform[at.Length];
            for (int i = 0; i < at.Length; i++) points[i] = Make("Checkpoint" + i, root, at[i].x, at[i].y).transform;
            return points;
        }

        // ---- Player: the cell, its receptor that creatures touch, its view and inner sprites ----
        static PlayerController BuildPlayer()
        {
            GameObject player = Make("Player");
            player.tag = "Player";
            player.layer = PlayerLayer;
            Add<Rigidbody2D>(player, "gravityScale", 0f, "drag", 1.5f, "angularDrag", 0.05f, "mass", 1f);
            Add<CircleCollider2D>(player, "radius", 0.5f);
            Add<Animator>(player);
            Add<SpriteRenderer>(player, "_sprite", Art("Player_Zygote"));

            GameObject receptor = Make("Receptor", player.transform);
            receptor.layer = PlayerLayer;
            Add<CircleCollider2D>(receptor, "radius", 0.55f, "isTrigger", true);
            Add<PlayerReceptor>(receptor);

            Transform fetus = Sprite("Fetus", player.transform, Art("Player_Fetus", 0.4f, 0.4f)).transform;
            Transform eyes = Sprite("Eyes", player.transform, Art("Player_Eyes", 0.3f, 0.15f)).transform;
            GameObject view = Make("FieldOfView", player.transform);
            Add<FieldOfView>(view);
            Transform mask = Make("SphereMask", player.transform).transform;
            SpriteRenderer shadow = Sprite("Shadow", player.transform, Art("Player_Shadow"));
            shadow.material = new Material("PlayerShadow") { color = Color.black };

            return Add<PlayerController>(player,
                "_maximumStamina", 100f, "_dashStaminaCost", 100f, "_staminaCoolDownTime", 3f,
                "_staminaIdleCountdownTime", 1f, "_staminaIdleRecoveryTime", 3f, "_nutrientsStaminaRecoveryPercentage", 0.1f,
                "_maximumMoveSpeed", 5f, "_minimumMoveAcceleration", 10f, "_maximumMoveAcceleration", 30f, "_maximumDistanceFromPlayer", 10f,
                "_dashSpeed", 25f, "_dashBouncePercentage", 0.2f, "_dashStopSpeed", 3f, "_dashAttachSpeed", 5f, "_dashTime", 0.2f,
                "_maximumHitPoints", 3, "_dangerInvincibilityTime", 1f, "_dangerCooldownTime", 4f,
                "_shadowDarkColor", Color.black, "_shadowHurtColor", Color.red, "_shadowInvincibleColor", new Color(1f, 0.6f, 0.6f, 1f),
                "_playerReceptor", receptor, "_fieldOfView", view, "_sphereWallMask", mask, "_shadow", shadow.transform,
                "_playerFetusSprite", fetus, "_playerEyesSprite", eyes, "_tapCooldownTime", 0.4f);
        }

        // ---- Cameras: the main camera with the brain, the virtual camera on the player, a parallax layer ----
        static CameraController BuildCameras(Transform player)
        {
            GameObject root = Make("Cameras");
            GameObject main = Make("MainCamera", root.transform);
            main.transform.localPosition = new Vector3(0f, 0f, -10f);
            main.tag = "MainCamera";
            Add<Camera>(main, "orthographic", true, "orthographicSize", 7f);
            Add<CinemachineBrain>(main);
            GameObject vcam = Make("VirtualCamera", root.transform);
            vcam.transform.localPosition = new Vector3(0f, 0f, -10f);
            Add<CinemachineVirtualCamera>(vcam, "Follow", player, "m_Lens", new LensSettings { OrthographicSize = 7f });

            GameObject parallax = Make("Parallax", root.transform);
            Transform background = Sprite("Background", parallax.transform, Art("BG_Womb", 18f, 36f)).transform;
            Add<ParallaxEffect>(parallax, "_backgroundLayers",
                new[] { new ParallaxEffect.ParallaxLayer { layer = background, parallaxAmount = 0.8f } });
            return Add<CameraController>(root, "_virtualCamera", vcam, "_mainCamera", main.transform, "_parallaxEffect", parallax);
        }

        // ---- UI: cursor, nutrient bar and stage icon (the info panel), pause menu with its options ----
        static UIController BuildUI()
        {
            GameObject root = Make("UI");
            GameObject cursor = Make("Cursor", root.transform, 960f, 540f);
            Add<Image>(cursor, "sprite", Art("UI_Cursor"));
            GameObject full = Make("CursorFull", cursor.transform);
            Add<Image>(full, "sprite", Art("UI_CursorFull"));
            GameObject empty = Make("CursorEmpty", cursor.transform);
            Add<Image>(empty, "sprite", Art("UI_CursorEmpty"));
            empty.SetActive(false);
            GameObject dash = Make("CursorDash", cursor.transform);
            Add<Image>(dash, "sprite", Art("UI_CursorDash"));
            dash.SetActive(false);

            GameObject info = Make("Info", root.transform, 160f, 980f);
            GameObject bar = Make("Nutrients", info.transform, 120f, 0f);
            Add<Image>(bar, "sprite", Art("UI_NutrientsFrame"));
            GameObject fill = Make("NutrientsFill", bar.transform);
            Add<Image>(fill, "sprite", Art("UI_NutrientsFill"));
            Image stage = Add<Image>(Make("StageImage", info.transform));
            string[] stages = { "Zygote", "4Cell", "Morula", "Blastocyst", "Fetus", "Infant" };
            var stageSprites = new Sprite[stages.Length];
            for (int i = 0; i < stages.Length; i++) stageSprites[i] = Art("UI_Stage_" + stages[i]);

            GameObject pauseUI = Make("PauseMenuUI", root.transform, 960f, 540f);
            PauseMenu pause = Add<PauseMenu>(Make("PauseMenu", pauseUI.transform));
            OptionsMenu options = BuildOptions(pauseUI.transform);
            pauseUI.SetActive(false);

            return Add<UIController>(root, "_UICursor", cursor.transform, "_UICursorDash", dash.transform,
                "_UICursorEmpty", empty, "_UICursorFull", full, "_UINutrientsFill", fill.transform,
                "_UIStageImage", stage, "_StageSprites", stageSprites, "_resizeSpeed", 0.5f, "_UIInfo", info,
                "_pauseMenuUI", pauseUI, "_pauseMenu", pause, "_optionsMenu", options);
        }

        /// <summary>The pause menu's options: toggle, sliders and labels wired as the scene's events are.</summary>
        static OptionsMenu BuildOptions(Transform parent)
        {
            GameObject go = Make("OptionsMenu", parent);
            Toggle fullScreen = Add<Toggle>(Make("FullscreenToggle", go.transform, 0f, 120f), "m_IsOn", true);
            Slider NewSlider(string name, float y) => Add<Slider>(Make(name, go.transform, 0f, y), "m_Value", 1f);
            Text Label(string name, float y) => Add<Text>(Make(name, go.transform, 200f, y), "text", "100%");
            Slider music = NewSlider("MusicSlider", 60f), sound = NewSlider("SoundSlider", 0f), ambient = NewSlider("AmbientSlider", -60f);
            GameObject preview = Make("SFXPreview", go.transform);
            AudioSource sfx = Source(preview, "SFX_UI_VolumePreview", 0.5f, UIGroup, false);

            OptionsMenu options = Add<OptionsMenu>(go, "_masterMixer", MasterMixer, "_sfxAudio", sfx,
                "fullScreenToggle", fullScreen, "musicSlider", music, "soundSlider", sound, "ambientSlider", ambient,
                "musicText", Label("MusicLabel", 60f), "soundText", Label("SoundLabel", 0f), "ambientText", Label("AmbientLabel", -60f));
            fullScreen.onValueChanged.AddListener(options.ToggleFullscreen);
            music.onValueChanged.AddListener(options.MusicValueChanged);
            sound.onValueChanged.AddListener(options.SoundValueChanged);
            ambient.onValueChanged.AddListener(options.AmbientValueChanged);
            go.SetActive(false);
            return options;
        }

        // ---- Helpers ----

        /// <summary>Blank placeholder art of a size in world units.</summary>
        internal static Sprite Art(string name, float w = 1f, float h = 1f) => new Sprite { name = name, size = new Vector2(w, h) };

        internal static SpriteRenderer Sprite(string name, Transform parent, Sprite sprite, float x = 0f, float y = 0f)
            => Add<SpriteRenderer>(Make(name, parent, x, y), "_sprite", sprite);

        /// <summary>A solid box on the environment layer, given by its corners.</summary>
        internal static GameObject Rock(string name, Transform parent, float x0, float y0, float x1, float y1, string tag = "RockWall")
            => Box(name, parent, (x0 + x1) / 2f, (y0 + y1) / 2f, x1 - x0, y1 - y0, EnvironmentLayer, tag, false);

        internal static GameObject Box(string name, Transform parent, float x, float y, float w, float h, int layer, string tag, bool trigger)
        {
            GameObject go = Make(name, parent, x, y);
            go.layer = layer;
            go.tag = tag;
            Add<BoxCollider2D>(go, "size", new Vector2(w, h), "isTrigger", trigger);
            return go;
        }
    }
}
