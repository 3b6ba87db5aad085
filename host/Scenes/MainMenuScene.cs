// MainMenu: MainMenuController on `MenuController` with its menu panel, the inactive `OptionsMenu`
// with its fullscreen toggle, three volume sliders and labels wired to its methods as the scene's
// persistent listeners would be, the master mixer, the SFX preview source, the two crossfades, the
// player object and the UI mixer group. Every object is a root, so `OptionsMenu/MusicSlider` reaches it.
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using static Host.Scenes.SceneBuilder;

namespace Host.Scenes
{
    public static class MainMenuScene
    {
        public static void Build()
        {
            var master = new AudioMixer { name = "Master" };
            var uiGroup = new AudioMixerGroup { name = "UI" };
            var sfxGroup = new AudioMixerGroup { name = "SFX" };

            GameObject menu = Make("MainMenu");
            Add<Image>(menu);

            GameObject preview = Make("SFXPreview");
            Add<AudioSource>(preview, "clip", AudioClip.Create("SFX_Preview", 44100, 1, 44100, false),
                "playOnAwake", false, "outputAudioMixerGroup", sfxGroup);

            GameObject optionsGo = Make("OptionsMenu");
            Add<Image>(optionsGo);
            Toggle fullScreen = Add<Toggle>(Make("FullscreenToggle", optionsGo.transform, 0f, 150f));
            Slider VolumeSlider(string name, float y) => Add<Slider>(Make(name, optionsGo.transform, 0f, y), "m_Value", 1f);
            Text VolumeLabel(string name, float y) => Add<Text>(Make(name, optionsGo.transform, 300f, y), "text", "100%");
            Slider music = VolumeSlider("MusicSlider", 50f), sound = VolumeSlider("SoundSlider", -50f), ambient = VolumeSlider("AmbientSlider", -150f);
            OptionsMenu options = Add<OptionsMenu>(optionsGo,
                "_masterMixer", master, "_sfxAudio", preview,
                "fullScreenToggle", fullScreen, "musicSlider", music, "soundSlider", sound, "ambientSlider", ambient,
                "musicText", VolumeLabel("MusicText", 50f), "soundText", VolumeLabel("SoundText", -50f), "ambientText", VolumeLabel("AmbientText", -150f));
            fullScreen.onValueChanged.AddListener(options.ToggleFullscreen);
            music.onValueChanged.AddListener(options.MusicValueChanged);
            sound.onValueChanged.AddListener(options.SoundValueChanged);
            ambient.onValueChanged.AddListener(options.AmbientValueChanged);
            optionsGo.SetActive(false);

            GameObject uiFade = Make("UICrossFade");
            Add<Image>(uiFade, "color", Color.black);
            uiFade.SetActive(false);
            GameObject spriteFade = Make("SpriteCrossFade");
            Add<SpriteRenderer>(spriteFade);
            spriteFade.SetActive(false);
            GameObject player = Make("Player");
            Add<SpriteRenderer>(player);
            player.SetActive(false);

            Add<MainMenuController>(Make("MenuController"),
                "_mainMenu", menu, "_optionsMenu", options, "_UICrossFade", uiFade, "_spriteCrossFade", spriteFade,
                "_player", player, "SceneName", "SCN_Main", "_maximumSFXSounds", 5, "_SFXUIMixerGroup", uiGroup);
        }
    }
}
