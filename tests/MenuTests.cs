/*
 * Drives the main menu through a TestHost: it calls menu methods by name, sets sliders and toggles
 * directly, and checks active objects, the active scene, the mixer and the lines the host prints.
 * Start builds each host and runs one step, so the menu's first frame is over before a test acts.
 * Printed lines of the form "audio: clip on source [group]" record which sound played on which
 * pooled source. Tests about stored volumes give two hosts the same prefs directory and dispose
 * the first before starting the second, so the second reads what the first stored.
 */
using System.IO;
using System.Linq;
using Host.Scenes;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The main menu and its options, driven as the host's send/slide/toggle/key commands do.</summary>
    public class MenuTests
    {
        static T Get<T>(string path) where T : Component => Engine.Find(path).GetComponent<T>();
        /// <summary>
        /// Asserts what Messages.Send returns, so a send that reports false fails the test at that
        /// call.
        /// </summary>
        static void Send(string obj, string method) => Assert.True(Messages.Send(Engine.Find(obj), method));
        /// <summary>
        /// Tests read the label and mixer right after this assignment with no step between, so
        /// setting value is enough to run the slider's handlers.
        /// </summary>
        static void Slide(string slider, float value) => Get<Slider>("OptionsMenu/" + slider).value = value;
        static string Label(string text) => Get<Text>("OptionsMenu/" + text).text;
        /// <summary>
        /// Reads the OptionsMenu's private _masterMixer by field name. It yields null when GetFloat
        /// reports the parameter unset, which tells an unset parameter apart from one set to a
        /// value such as -80.
        /// </summary>
        static float? Mixer(string name)
            => SceneBuilder.Get<AudioMixer>(Get<OptionsMenu>("OptionsMenu"), "_masterMixer").GetFloat(name, out float v) ? v : (float?)null;

        /// <summary>Starts the menu (its first frame runs Start and the options' Init), fullscreen as a fresh player is.</summary>
        static TestHost Start(string prefsDir = null, bool fullScreen = true)
        {
            // Set before the host is built so the options read it as they start; the
            // hover-and-quit test starts windowed and expects the toggle off.
            Screen.fullScreen = fullScreen;
            var host = new TestHost(prefsDir: prefsDir);
            host.Run("step");
            return host;
        }

        [Fact]
        public void StartingTheGameCrossfadesIntoTheMainSceneOnce()
        {
            using var host = Start();
            Send("MenuController", "NextScene");
            // The second NextScene is sent while the fade runs, and the Single checks below
            // require that it starts neither a second start sound nor a second load.
            host.Run("step");
            Assert.True(Engine.Find("UICrossFade").activeSelf);
            Assert.True(Engine.Find("Player").activeSelf);
            Send("MenuController", "NextScene");
            host.Run("step 3");
            Assert.True(Engine.Find("SpriteCrossFade").activeSelf);
            // After the three steps and 0.45 s the menu is still active, and 0.1 s later SCN_Main
            // is, so the load lands in that window.
            host.Run("wait 0.45");
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            host.Run("wait 0.1");
            Assert.Equal("SCN_Main", SceneManager.GetActiveScene().name);
            Assert.Single(host.Output, "audio: SFX_UI_Start on Sound0 [UI]");
            Assert.Single(host.Output, "scene: SCN_Main");
            host.Run("step");
            Assert.Equal(Variables.StageState.Zygote, GameManager.instance.stageState);
            Assert.False(Cursor.visible);
            Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void MainMenuButtonsOpenOptionsHoverAndQuit()
        {
            string prefs = TestHost.NewPrefsDir();
            using (var host = Start(prefs, fullScreen: false))
            {
                // The hover takes Sound0, and the confirm from opening the options takes the next
                // source, Sound1.
                Send("MenuController", "OnHoverSound");
                Send("MenuController", "LoadOptionsMenu");
                Assert.False(Engine.Find("MainMenu").activeSelf);
                Assert.True(Engine.Find("OptionsMenu").activeSelf);
                Assert.False(Get<Toggle>("OptionsMenu/FullscreenToggle").isOn);
                host.Run("slide OptionsMenu/MusicSlider 0.5\nsend MenuController QuitGame");
                // The back sound is printed before "quit", so QuitGame plays it first.
                Assert.True(host.Host.Ended);
                Assert.Equal(new[] { "audio: SFX_UI_Hover on Sound0 [UI]", "audio: SFX_UI_Confirm on Sound1 [UI]" },
                    host.Output.Where(l => l.StartsWith("audio:")).Take(2));
                Assert.Equal(new[] { "audio: SFX_UI_Back on Sound3 [UI]", "quit" }, host.Output.TakeLast(2));
            }
            // Quitting destroyed the options, which stored the volume for the next run.
            using (Start(prefs)) Assert.Equal("50%", Label("MusicText"));
        }

        [Fact]
        public void ClosingTheGameAtTheEndOfInputStoresTheVolumes()
        {
            string prefs = TestHost.NewPrefsDir();
            // Both streams are put back in finally, so a failing Main leaves the real console for
            // later tests.
            TextReader input = System.Console.In;
            TextWriter output = System.Console.Out;
            var printed = new StringWriter();
            try
            {
                System.Console.SetIn(new StringReader("send MenuController LoadOptionsMenu\nslide OptionsMenu/MusicSlider 0.25\n"));
                System.Console.SetOut(printed);
                // Main runs the piped commands, reaches the end of input and returns 0. The output
                // must end with "quit", so running out of input closes the game and stores the
                // 0.25 volume.
                Assert.Equal(0, Host.Program.Main(new[] { "--prefs", prefs }));
            }
            finally
            {
                System.Console.SetIn(input);
                System.Console.SetOut(output);
            }
            Assert.EndsWith("quit" + System.Environment.NewLine, printed.ToString());
            using (Start(prefs)) Assert.Equal("25%", Label("MusicText"));
        }

        [Fact]
        public void WithEverySourceTakenTheOldestIsStoppedAndReused()
        {
            using var host = Start();
            // Five hovers fill Sound0 to Sound4. The confirm then finds no free source and plays
            // on the oldest, Sound0, while the count stays five and Sound1 keeps playing.
            for (int i = 0; i < 5; i++) Send("MenuController", "OnHoverSound");
            Send("MenuController", "LoadOptionsMenu");
            Assert.Equal(Enumerable.Range(0, 5).Select(i => $"audio: SFX_UI_Hover on Sound{i} [UI]")
                .Append("audio: SFX_UI_Confirm on Sound0 [UI]"), host.Output.Where(l => l.StartsWith("audio:")));
            Assert.Equal(5, Engine.Find("MenuController").transform.childCount);
            Assert.Equal("SFX_UI_Confirm", Get<AudioSource>("MenuController/Sound0").clip.name);
            Assert.True(Get<AudioSource>("MenuController/Sound1").isPlaying);
        }

        [Fact]
        public void SlidersSetLabelsAndMixerAndPreviewTheSoundOnlyOnce()
        {
            using var host = Start();
            Send("MenuController", "LoadOptionsMenu");
            // 0.756 shows as "75%", so the label truncates rather than rounds, and the mixer gets
            // 20 × log10(0.756), about -2.43 dB. At 0 the mixer gets -80, where the formula would
            // give negative infinity.
            Slide("MusicSlider", 0.756f);
            Slide("AmbientSlider", 0f);
            Assert.Equal("75%", Label("MusicText"));
            Assert.Equal(20f * Mathf.Log10(0.756f), Mixer("MusicVolume"));
            Assert.Equal("0%", Label("AmbientText"));
            Assert.Equal(-80f, Mixer("EnvironmentVolume"));

            int start = host.Output.Count;
            // Two moves in a row preview once, and a move after 1.1 s previews again, so the count
            // is 2.
            Slide("SoundSlider", 0.5f);
            Slide("SoundSlider", 0.4f);
            Assert.Equal("40%", Label("SoundText"));
            Assert.Equal(20f * Mathf.Log10(0.4f), Mixer("SFXVolume"));
            host.Run("wait 1.1");
            Slide("SoundSlider", 0.3f);
            Assert.Equal(2, host.Output.Skip(start).Count(l => l == "audio: SFX_Preview on SFXPreview [SFX]"));

            // Once the menu is closed, a move after the same wait no longer previews.
            Send("OptionsMenu", "CloseMenu");
            host.Run("wait 1.1");
            Slide("SoundSlider", 0.2f);
            Assert.DoesNotContain("SFX_Preview", host.Output.Last());
        }

        [Fact]
        public void FullscreenHoverAndEscapeGoBackToTheMenu()
        {
            using var host = Start();
            Send("MenuController", "LoadOptionsMenu");
            // The expected sounds are confirm for opening, confirm for this toggle, hover, and
            // back when Escape returns to the main menu; Split(' ')[1] takes the clip name.
            Get<Toggle>("OptionsMenu/FullscreenToggle").isOn = false;
            Assert.False(Screen.fullScreen);
            Send("OptionsMenu", "OnHover");
            InputFeed.PressKey(KeyCode.Escape);
            host.Run("step");
            Assert.True(Engine.Find("MainMenu").activeSelf);
            Assert.False(Engine.Find("OptionsMenu").activeSelf);
            Assert.Equal(new[] { "SFX_UI_Confirm", "SFX_UI_Confirm", "SFX_UI_Hover", "SFX_UI_Back" },
                host.Output.Where(l => l.StartsWith("audio:")).Select(l => l.Split(' ')[1]));
        }

        [Fact]
        public void VolumesAreSavedOnSceneChangeAndRestoredOnTheNextRun()
        {
            string prefs = TestHost.NewPrefsDir();
            using (var first = Start(prefs))
            {
                // On a fresh prefs directory SFXVolume reads 1 while the mixer parameter is still
                // unset.
                Assert.Equal(1f, PlayerPrefs.GetFloat("SFXVolume"));
                Assert.Null(Mixer("SFXVolume"));
                Send("MenuController", "LoadOptionsMenu");
                Slide("MusicSlider", 0.5f);
                Slide("SoundSlider", 0.25f);
                Slide("AmbientSlider", 0f);
                Send("OptionsMenu", "CloseMenu");
                // The test expects the scene change this wait lets happen to store the three
                // volumes.
                Send("MenuController", "NextScene");
                first.Run("wait 1");
            }
            using (var second = Start(prefs))
            {
                // Slider, labels and mixer come back without any audio line, so restoring previews
                // no sound.
                Assert.Equal(0.5f, Get<Slider>("OptionsMenu/MusicSlider").value);
                Assert.Equal("25%", Label("SoundText"));
                Assert.Equal(20f * Mathf.Log10(0.25f), Mixer("SFXVolume"));
                Assert.Equal("0%", Label("AmbientText"));
                Assert.Equal(-80f, Mixer("EnvironmentVolume"));
                Assert.DoesNotContain(second.Output, l => l.StartsWith("audio:"));
            }
        }
    }
}
