/*
 * Drives SCN_Main's pause menu with Escape presses, mouse input, and sends to PauseMenu in place
 * of its buttons. It then checks GameIsPaused, Time.timeScale, the cursor and which menu objects
 * are shown. UISounds reduces the output to the clip names of UI sound lines, so whole sequences
 * can be compared.
 */
using System.Linq;
using Host.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>SCN_Main's pause menu, driven by Escape and the host's send as its buttons would.</summary>
    public class PauseMenuTests
    {
        /// <summary>
        /// Uses activeInHierarchy, so a menu counts as hidden whenever UI/PauseMenuUI above it is
        /// off.
        /// </summary>
        static bool Shown(string path) => Engine.Find(path).activeInHierarchy;

        [Fact]
        public void EscapePausesAndResumesTheMenuButtonsWorkAndTheEatenOrbEndsPausing()
        {
            using var host = new TestHost("SCN_Main");
            // Escape comes while the player swims toward the pointer. With timeScale at 0, the
            // position after a further second must be unchanged.
            host.Run("mouse 1400 540\nhold left\nwait 0.5\nkey Escape");
            Vector3 at = MainScene.Player.transform.position;
            Assert.True(at.x > 1f, "the player was moving to the pointer");
            host.Run("wait 1");
            Assert.True(Shown("UI/PauseMenuUI/PauseMenu"));
            Assert.True(UIController.GameIsPaused && Time.timeScale == 0f && Cursor.visible);
            Assert.Equal(at, MainScene.Player.transform.position);
            host.Run("release left\nkey Escape");
            Assert.False(UIController.GameIsPaused || Shown("UI/PauseMenuUI") || Cursor.visible);
            Assert.Equal(1f, Time.timeScale);

            // The options open over the pause menu; Escape closes them and leaves the game paused.
            host.Run("key Escape\nsend PauseMenu LoadOptionsMenu");
            Assert.True(Shown("UI/PauseMenuUI/OptionsMenu") && !Shown("UI/PauseMenuUI/PauseMenu"));
            host.Run("key Escape");
            Assert.True(Shown("UI/PauseMenuUI/PauseMenu") && !Shown("UI/PauseMenuUI/OptionsMenu"));
            Assert.True(UIController.GameIsPaused);
            host.Run("send PauseMenu CloseMenu");
            Assert.False(UIController.GameIsPaused || Shown("UI/PauseMenuUI"));
            Assert.Equal(new[] { "SFX_UI_Confirm", "SFX_UI_Back", "SFX_UI_Back" }, UISounds(host));

            // Once the orb is eaten Escape no longer pauses.
            host.Run("send GameManager OrbEaten\nkey Escape");
            Assert.False(UIController.GameIsPaused || Shown("UI/PauseMenuUI"));
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void LeavingForTheMainMenuUnpausesAndQuittingEndsTheGame()
        {
            using var host = new TestHost("SCN_Main");
            host.Run("key Escape\nsend PauseMenu LoadMainMenu\nstep 2");
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            // Leaving for the menu while paused resets both the flag and the time scale.
            Assert.False(UIController.GameIsPaused);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(new[] { "SFX_UI_Confirm" }, UISounds(host));

            using var again = new TestHost("SCN_Main");
            again.Run("key Escape\nsend PauseMenu QuitGame\nstep");
            Assert.True(again.Host.Ended);
            // In this scene UI sounds go to the SFX_UI group, so the line differs from the main
            // menu's.
            Assert.Equal(new[] { "audio: SFX_UI_Back on Sound0 [SFX_UI]", "quit" }, again.Output.TakeLast(2));
        }

        /// <summary>
        /// Keeps only lines starting with "audio: SFX_UI"; the second space-separated word is the
        /// clip name.
        /// </summary>
        static string[] UISounds(TestHost host)
            => host.Output.Where(l => l.StartsWith("audio: SFX_UI")).Select(l => l.Split(' ')[1]).ToArray();
    }
}
