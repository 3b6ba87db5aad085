/*
 * Plays SCN_Main through a TestHost with mouse, tap, key and wait commands. It checks movement,
 * dashing, growth through the stages, checkpoints, breakable walls, the camera, eating, damage and
 * the ending. The tests that press Space or digit keys build the host in editor mode. Private
 * player fields are read and set through SceneBuilder by name, so those names must match the
 * fields. Teleport and DashEastInto place the player before the physics steps a test then runs.
 */
using Cinemachine;
using Host.Scenes;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Variables;
using Xunit;

namespace Tests
{
    /// <summary>The jobs of SCN_Main that a player drives with the mouse, typed into the host.</summary>
    public class PlayerTests
    {
        static TestHost Main(bool editor = false, string platform = null) => new TestHost("SCN_Main", editor: editor, platform: platform);

        static PlayerController Player => MainScene.Player;
        static Vector2 Velocity => Player.GetComponent<Rigidbody2D>().velocity;
        static GameObject Find(string path) => Engine.Find(path);
        /// <summary>
        /// Reads the zoom the virtual camera asks for; the camera test also checks Camera.main once
        /// the zoom has ended.
        /// </summary>
        static float Lens => Find("Cameras/VirtualCamera").GetComponent<CinemachineVirtualCamera>().m_Lens.OrthographicSize;

        /// <summary>Puts the player at a place at rest; the next physics step sees it there.</summary>
        static void Teleport(float x, float y)
        {
            Player.transform.position = new Vector3(x, y, 0f);
            // Zeroing the velocity keeps earlier motion from carrying into the next step.
            Player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        }

        /// <summary>From rest 3 units west of (x, y), a dash east with the pointer far to the right.</summary>
        static void DashEastInto(TestHost host, float x, float y)
        {
            Teleport(x - 3f, y);
            // With the pointer far right at x 1900, one step passes before the right click, and
            // 0.3 s covers the dash over the 3 units to the target.
            host.Run("mouse 1900 540\nstep\nclick right\nwait 0.3");
        }

        [Fact]
        public void HoldingLeftPushesTowardsThePointerHarderWhenFartherUpToTheCap()
        {
            using var host = Main();
            // The pointer at 1037 is 77 pixels right of 960, and 1900 is 940 pixels right. The
            // same 0.1 s from rest gives 2.5 to 3.5 times the speed at 1900, so the push grows
            // with distance but far less than in proportion.
            host.Run("mouse 1037 540\nhold left\nwait 0.1");
            float near = Velocity.x;
            Teleport(0f, 0f);
            host.Run("mouse 1900 540\nwait 0.1");
            Assert.InRange(Velocity.x, 2.5f * near, 3.5f * near);

            // After 1.5 s more the speed sits at its cap of 4.5 to 5. There is no vertical part,
            // since the pointer stays on row 540.
            host.Run("wait 1.5");
            Assert.InRange(Velocity.magnitude, 4.5f, 5f);
            Assert.Equal(0f, Velocity.y, 3);
            Transform fetus = Find("Player/Fetus").transform;
            Assert.True(fetus.localPosition.x < -0.05f, "the fetus drifts against the travel");
            Assert.Equal(fetus.localPosition, Find("Player/Eyes").transform.localPosition);

            // Releasing does not stop the player at once; a second later it still drifts east at
            // 0.5 to 1.5.
            host.Run("release left\nwait 1");
            Assert.InRange(Velocity.x, 0.5f, 1.5f);
        }

        [Fact]
        public void RightButtonDashesSpendsStaminaAndBouncesOffWalls()
        {
            using var host = Main();
            var lines = host.Run("mouse 1900 540\nclick right");
            Assert.Contains(lines, l => l.StartsWith("audio: SFX_PLR_Dash_0"));
            // The dash starts at 24 to 25 and has fallen to 2.5 to 3 after 0.25 s.
            Assert.InRange(Velocity.x, 24f, 25f);
            Assert.True(Find("UI/Cursor/CursorDash").activeSelf);
            host.Run("wait 0.25");
            Assert.InRange(Velocity.x, 2.5f, 3f);

            // A second dash before recharge plays the unavailable sound. Within 3 s the recharge
            // sound plays and the dash cursor goes off.
            Assert.Contains(host.Run("click right"), l => l.StartsWith("audio: SFX_PLR_Dash_Unavailable"));
            Assert.Contains(host.Run("wait 3"), l => l.StartsWith("audio: SFX_PLR_Dash_Recharge"));
            Assert.False(Find("UI/Cursor/CursorDash").activeSelf);

            // Into the divider north of the first door: back at a fifth of the dash speed.
            DashEastInto(host, 12f, 6f);
            // Against a dash of about 24.5, -4 to -5 is about a fifth, reversed.
            Assert.InRange(Velocity.x, -5f, -4f);
            Assert.Contains(host.Output, l => l.StartsWith("audio: SFX_PLR_CollideWallRock"));
        }

        [Fact]
        public void OnAndroidTwoTapsInTimeDash()
        {
            using var host = Main(platform: "Android");
            // Taps 0.5 s apart do not dash, but a tap 0.2 s after the last one does, so the window
            // for a pair lies between those gaps.
            host.Run("mouse 1900 540\ntap\nwait 0.5\ntap");
            Assert.Equal(0f, Velocity.x);
            host.Run("wait 0.2\ntap\nstep");
            Assert.InRange(Velocity.x, 24f, 25f);
        }

        [Fact]
        public void GrowingMovesEveryPartOfTheGameOneStageOn()
        {
            using var host = Main(editor: true);
            // In editor mode each Space grows the player one stage. The first reaches FourCell and
            // updates the lens, wall signals, animator, view radius, stage image and an emptied
            // nutrient bar.
            var lines = host.Run("key Space\nwait 1");
            Assert.Equal(StageState.FourCell, GameManager.instance.stageState);
            Assert.Contains("audio: SFX_Player_Evolve_01 on Player [SFX_Player]", lines);
            Assert.Equal(8f, Lens);
            Assert.True(Find("Level/Walls/FourCellWall/Signals/Signal").activeSelf);
            Assert.False(Find("Level/Walls/MorulaWall/Signals/Signal").activeSelf);
            Assert.Equal(Creatures.FourCell, Player.PlayerType);
            Assert.Equal(1, Player.GetComponent<Animator>().GetInteger("CellStage"));
            Assert.Equal(11.5f, Find("Player/FieldOfView").GetComponent<FieldOfView>().viewRadius);
            Assert.Equal("UI_Stage_4Cell", Find("UI/Info/StageImage").GetComponent<Image>().sprite.name);
            Assert.Equal(0f, Find("UI/Info/Nutrients/NutrientsFill").transform.localScale.x);

            Assert.NotNull(Find("AI/NotySpawner"));
            // The second Space, to Morula, removes the Noty spawner. The third sets checkpoint 3,
            // and the fourth shows the stage 6 set dressing and hides its Orro wall.
            host.Run("key Space");
            Assert.Null(Find("AI/NotySpawner"));
            host.Run("key Space");
            Assert.Equal(3, GameStats.CheckpointID);
            Assert.False(Find("Level/Stage6SetDressing").activeSelf);
            host.Run("key Space");
            Assert.True(Find("Level/Stage6SetDressing").activeSelf);
            Assert.False(Find("Level/Walls/Stage6OrroWall").activeSelf);

            host.Run("key Space");
            // After the fifth Space, feeding 100 ends at Infant, and the nutrients hold
            // STAGENUTRIENTS[5] plus the 100 fed.
            GameManager.instance.FeedPlayer(100);
            Assert.Equal(StageState.Infant, GameManager.instance.stageState);
            Assert.Equal(PlayerVariables.STAGENUTRIENTS[5] + 100, SceneBuilder.Get<int>(Player, "_nutrients"));
        }

        [Fact]
        public void CheckpointsGoOnlyForwardAndAReloadRestoresTheStoredOne()
        {
            using var host = Main(editor: true);
            host.Run("key Space\nkey Space");
            // Two Spaces reach Morula, and a dash east to x 74 sets checkpoint 2. Firing
            // FourCellWall's event afterwards leaves it at 2.
            DashEastInto(host, 74f, 0f);
            Assert.Equal(2, GameStats.CheckpointID);
            GameManager.instance.TriggerGameEvent(GameTriggers.FourCellWall);
            Assert.Equal(2, GameStats.CheckpointID);

            // The reload restores checkpoint 2: the player is back at (82, 0) as a Morula with
            // STAGENUTRIENTS[2] nutrients.
            Assert.Contains("scene: SCN_Main", host.Run("send Player EndPlayerDeath\nstep 2"));
            Assert.Equal(new Vector3(82f, 0f, 0f), Player.transform.position);
            Assert.Equal(StageState.Morula, GameManager.instance.stageState);
            Assert.Equal(PlayerVariables.STAGENUTRIENTS[2], SceneBuilder.Get<int>(Player, "_nutrients"));
            foreach (string wall in new[] { "FourCellWall", "MorulaWall" })
            {
                Assert.True(Find($"Level/Walls/{wall}/ArtLocked").activeSelf);
                // Walls behind the checkpoint come back locked, with _breakSinceState at
                // StageState.Length, one past the last stage.
                Assert.Equal(StageState.Length, SceneBuilder.Get<StageState>(Find("Level/Walls/" + wall).GetComponent<BreakableWall>(), "_breakSinceState"));
            }

            // Checkpoint 4 sets Orro at its stage 4 spawn and silences the first zone's music.
            host.Run("key Alpha5\nstep");
            Assert.Equal(new Vector2(60f, -26f), (Vector2)Find("AI/MainOrro").transform.position);
            Assert.False(Find("Audio/Music/Zone1Base").GetComponent<AudioSource>().isPlaying);
        }

        [Fact]
        public void FirstWallFiresItsEventOnceAndFadesTheTutorialForGood()
        {
            using var host = Main();
            Assert.True(Find("Level/Tutorials/TutorialMove").activeSelf);
            // Breaking the first wall turns its collider off without setting a checkpoint, and the
            // dash tutorial is mid-fade, with alpha between 0.1 and 0.9.
            DashEastInto(host, 13f, 0f);
            Assert.False(Find("Level/Walls/FirstWall").GetComponent<BoxCollider2D>().enabled);
            Assert.Equal(0, GameStats.CheckpointID);
            Assert.InRange(Find("Level/Tutorials/TutorialDash").GetComponent<SpriteRenderer>().color.a, 0.1f, 0.9f);
            host.Run("wait 0.5");
            Assert.False(Find("Level/Tutorials/TutorialMove").activeSelf);

            // After death the reload puts the player at (22, 0), and the move tutorial stays gone.
            host.Run("send Player EndPlayerDeath\nstep 2");
            Assert.Equal(new Vector3(22f, 0f, 0f), Player.transform.position);
            Assert.False(Find("Level/Tutorials/TutorialMove").activeSelf);

            // Entering a zone fires its event to every controller, and the zone goes.
            Teleport(45.5f, -26f);
            // Two steps let physics see the player inside ExitOrroCave. A second later the zone is
            // destroyed, checkpoint 4 is set, the stealth music plays, and the lens and target
            // view size change.
            var lines = host.Run("step 2\nwait 1");
            Assert.Null(Find("Level/Events/ExitOrroCave"));
            Assert.Equal(4, GameStats.CheckpointID);
            Assert.Contains(lines, l => l.StartsWith("audio: MUS_OrroStealth"));
            Assert.Equal(9f, Lens);
            Assert.Equal(PlayerVariables.STAGEFOV[3], SceneBuilder.Get<float>(Player, "_targetFOVSize"));
        }

        [Fact]
        public void ADashBreaksAWallOfTheStageWhichGrowsBackLockedOnceLeftOutward()
        {
            using var host = Main(editor: true);
            host.Run("key Space");
            GameObject wall = Find("Level/Walls/FourCellWall");
            var nodes = SceneBuilder.Get<System.Collections.Generic.List<Node>>(wall.GetComponent<BreakableWall>(), "_collidingNodes");
            Assert.NotEmpty(nodes);
            // As a 4-cell, the dash to x 75 leaves MorulaWall standing.
            DashEastInto(host, 75f, 0f);
            Assert.True(Find("Level/Walls/MorulaWall").GetComponent<BoxCollider2D>().enabled, "Morula's wall is not for a 4-cell");

            // Three seconds is the recharge time the dash test shows, so the next dash is
            // available.
            host.Run("wait 3");
            // Breaking FourCellWall makes all its nodes walkable and sets checkpoint 1.
            DashEastInto(host, 43f, 0f);
            Assert.Contains(host.Output, l => l.StartsWith("audio: SFX_AMB_WallStoneBreak"));
            Assert.False(wall.GetComponent<BoxCollider2D>().enabled);
            Assert.False(Find("Level/Walls/FourCellWall/Art").activeSelf);
            Assert.True(Find("Level/Walls/FourCellWall/Particles").activeSelf);
            Assert.All(nodes, n => Assert.True(n.Walkable));
            Assert.Equal(1, GameStats.CheckpointID);

            // Swimming east past x 51 closes the wall again: it shows ArtLocked, its nodes become
            // unwalkable, and a later dash leaves it closed.
            host.Run("hold left\nwait 2.5\nrelease left\nwait 0.5");
            Assert.True(Player.transform.position.x > 51f);
            Assert.True(wall.GetComponent<BoxCollider2D>().enabled);
            Assert.True(Find("Level/Walls/FourCellWall/ArtLocked").activeSelf);
            Assert.All(nodes, n => Assert.False(n.Walkable));
            host.Run("wait 3");
            DashEastInto(host, 46f, 0f);
            Assert.True(wall.GetComponent<BoxCollider2D>().enabled, "a locked wall stays");

            // The Orro wall's regenerate event grows it back at once.
            BreakableWall orroWall = Find("Level/Walls/OrroWall").GetComponent<BreakableWall>();
            // Broken directly, the Orro wall closes as soon as the teleport to (90, -17) lets its
            // event fire two steps later.
            orroWall.TryBreakWall(StageState.Blastocyst);
            host.Run("step");
            Teleport(90f, -17f);
            host.Run("step 2\nwait 0.5");
            Assert.True(orroWall.GetComponent<BoxCollider2D>().enabled);
        }

        [Fact]
        public void TheCameraFollowsThePlayerZoomsOnCaveEventsAndScrollsTheParallax()
        {
            using var host = Main(editor: true);
            // At (90, -17) the lens is 7. The NurseryWall event zooms to 12 over about a second,
            // passing 9.4 to 9.7 halfway, and then the main camera matches that size and the
            // player's position.
            Teleport(90f, -17f);
            host.Run("step 2");
            Assert.Equal(7f, Lens);
            GameManager.instance.TriggerGameEvent(GameTriggers.NurseryWall);
            host.Run("wait 0.5");
            Assert.InRange(Lens, 9.4f, 9.7f);
            host.Run("wait 0.6");
            Assert.Equal(12f, Lens);
            Assert.Equal(12f, Camera.main.orthographicSize);
            Assert.Equal(new Vector2(90f, -17f), (Vector2)Camera.main.transform.position);

            // The background sits at 0.8 of the camera's position: 0.8 × 90 = 72 and 0.8 × -17 =
            // -13.6.
            Assert.Equal(new Vector2(72f, -13.6f), (Vector2)Find("Cameras/Parallax/Background").transform.position);

            // Swimming east through room 4 takes the part of the camera's travel that the layer does not
            // follow (0.2) past the layer's length (18): the layer jumps on by that length.
            host.Run("key Alpha3\nmouse 1900 540\nhold left\nwait 1");
            Transform background = Find("Cameras/Parallax/Background").transform;
            // The background's offset from 0.8 of the camera's x is 0 until 0.2 of that x passes
            // 18, which happens at x 90. Past that point the offset becomes 18.
            Assert.Equal(0f, background.position.x - 0.8f * Camera.main.transform.position.x, 0);
            host.Run("wait 1");
            Assert.True(Camera.main.transform.position.x > 90f);
            Assert.Equal(18f, background.position.x - 0.8f * Camera.main.transform.position.x, 0);
        }

        [Fact]
        public void TouchingTheOrbEndsTheGameAndTheCreditsGoToTheMenu()
        {
            using var host = Main(editor: true);
            // From checkpoint 6 the Fetus swims west at the eaten Orro roaming the last room, eats it and grows.
            host.Run("key Alpha7\nhold left");
            // Each round puts the pointer 300 pixels from (960, 540) toward the Orro's second
            // segment, or due left once it is gone. There are at most 80 rounds of 0.25 s, 20 s in
            // all.
            for (int i = 0; i < 80 && GameManager.instance.stageState == StageState.Fetus; i++)
            {
                GameObject orro = Find("AI/EatenOrro/Body/Segment2");
                Vector3 to = (orro == null ? Vector3.left : orro.transform.position - Player.transform.position).normalized;
                host.Run($"mouse {960 + (int)(300 * to.x)} {540 + (int)(300 * to.y)}\nwait 0.25");
            }
            Assert.Equal(StageState.Infant, GameManager.instance.stageState);
            Assert.Equal(6, GameStats.CheckpointID);

            // Then it swims on to the orb at the room's west end.
            host.Run("mouse 100 540");
            // At most 600 steps swimming left; touching the orb sets the checkpoint to -1.
            for (int i = 0; i < 600 && GameStats.CheckpointID == 6; i++) host.Run("step");
            Assert.Equal(-1, GameStats.CheckpointID);
            var lines = host.Run("step");
            // The orb shrinks from the next step and is gone within a second, with the UI hidden
            // and the zone music and ambience stopped.
            Assert.True(Find("Level/EndingOrb").transform.localScale.x < 1f);
            lines = host.Run("wait 1");
            Assert.Null(Find("Level/EndingOrb"));
            Assert.False(Find("UI/Info").activeSelf);
            Assert.False(Find("Audio/Music/Zone5Sibling").GetComponent<AudioSource>().isPlaying);
            Assert.All(Find("Audio/Ambience").GetComponents<AudioSource>(), a => Assert.False(a.isPlaying));
            Assert.Contains(lines, l => l.StartsWith("audio: Ripping_SFX"));
            // The ending scene does not load in the next 4.3 s but does within 0.3 s more, and the
            // infant music plays just once; activating EndCredits then loads MainMenu.
            Assert.DoesNotContain("scene: EndingScene", host.Run("wait 4.3"));
            Assert.Single(host.Output, l => l.StartsWith("audio: MUS_ReachInfant"));
            Assert.Contains("scene: EndingScene", host.Run("wait 0.3"));
            Assert.Contains("scene: MainMenu", host.Run("activate EndCredits\nstep"));
        }

        [Fact]
        public void EditorKeysRestartAtCheckpointsGrowAndMuteTheMixerBuses()
        {
            using var host = Main(editor: true);
            // Alpha3 reloads at checkpoint 2 as a Morula at (82, 0), and Space still grows from
            // there.
            Assert.Contains("scene: SCN_Main", host.Run("key Alpha3\nstep"));
            Assert.Equal(new Vector3(82f, 0f, 0f), Player.transform.position);
            Assert.Equal(StageState.Morula, GameManager.instance.stageState);
            host.Run("key Space");
            Assert.Equal(StageState.Blastocyst, GameManager.instance.stageState);

            // Between them, Z, X and C mute the three buses to -80. Pressing them again restores
            // EnvironmentVolume -10, MusicVolume 0 and SFXVolume 10.
            host.Run("key Z\nkey X\nkey C");
            Assert.Contains("mixer MasterMixer: EnvironmentVolume=-80, MusicVolume=-80, SFXVolume=-80", host.Run("mixer MasterMixer"));
            host.Run("key Z\nkey X\nkey C");
            Assert.Contains("mixer MasterMixer: EnvironmentVolume=-10, MusicVolume=0, SFXVolume=10", host.Run("mixer MasterMixer"));
        }

        [Fact]
        public void TouchingACreatureOfTheStagePullsItInAndFeedsThePlayer()
        {
            using var host = Main();
            // Stamina is set to 50, so the 60 after eating shows a gain of 10.
            SceneBuilder.Set(Player, "_playerStamina", 50f, "_staminaIdleCountdown", 10f);
            Vector3 noty = Find("AI/Noty").transform.position;
            Teleport(noty.x - 0.9f, noty.y);
            var lines = host.Run("wait 1");
            Assert.Null(Find("AI/Noty"));
            Assert.Contains(lines, l => l.StartsWith("audio: Player_Eat_Small"));
            // The meal gives 2 nutrients, and the bar's scale shows them out of 12: 2 / 12, about
            // 0.167.
            Assert.Equal(2, SceneBuilder.Get<int>(Player, "_nutrients"));
            Assert.Equal(60f, SceneBuilder.Get<float>(Player, "_playerStamina"));
            Assert.True(Player.GetComponent<Animator>().IsTriggerSet("Eat"));
            Assert.Equal(2f / 12f, Find("UI/Info/Nutrients/NutrientsFill").transform.localScale.x, 3);

            // A Zygote is too young for its sibling.
            Vector3 sibling = Find("AI/ZygoteSibling").transform.position;
            // Touched by a Zygote, the sibling stays and the nutrients are unchanged.
            Teleport(sibling.x + 0.9f, sibling.y);
            host.Run("wait 1");
            Assert.NotNull(Find("AI/ZygoteSibling"));
            Assert.Equal(2, SceneBuilder.Get<int>(Player, "_nutrients"));
        }

        [Fact]
        public void AHitPushesAwayASecondInDangerKillsAndDeathReloads()
        {
            using var host = Main(editor: true);
            // The dash spends stamina, yet after the hit stamina reads 100. The hit pushes the
            // player west faster than 8, starts invincibility and danger, and sets the view target
            // to FOVMULTIPLIERDANGER.
            host.Run("mouse 1900 540\nclick right");
            Transform gump = Find("AI/Gump").transform;
            Teleport(gump.position.x - 1.1f, gump.position.y);
            host.Run("step 2");
            Assert.True(Velocity.x < -8f, "pushed away from the Gump");
            Assert.Equal(100f, SceneBuilder.Get<float>(Player, "_playerStamina"));
            Assert.True(SceneBuilder.Get<bool>(Player, "_isInvincible") && SceneBuilder.Get<bool>(Player, "_isInDanger"));
            Assert.Equal(PlayerVariables.FOVMULTIPLIERDANGER, SceneBuilder.Get<float>(Player, "_targetMultiplierFOVSize"));
            Material shadow = Find("Player/Shadow").GetComponent<SpriteRenderer>().material;
            Color flash = shadow.color;
            // Within 0.3 s the shadow's colour has moved away from its value at the hit.
            host.Run("wait 0.3");
            Assert.NotEqual(flash, shadow.color);

            // A second later invincibility has ended, so a second touch kills: the receptor moves
            // to the Dead layer, IsAlive is cleared and Death is triggered.
            host.Run("wait 1");
            Assert.False(SceneBuilder.Get<bool>(Player, "_isInvincible"));
            Teleport(gump.position.x - 1.1f, gump.position.y);
            host.Run("step 2");
            Assert.Equal(MainScene.DeadLayer, Find("Player/Receptor").layer);
            Animator animator = Player.GetComponent<Animator>();
            Assert.False(animator.GetBool("IsAlive"));
            Assert.True(animator.IsTriggerSet("Death"));
            // A second after death the view radius is 0, and EndPlayerDeath then reloads with the
            // player at the origin.
            host.Run("wait 1");
            Assert.Equal(0f, Find("Player/FieldOfView").GetComponent<FieldOfView>().viewRadius);
            Assert.Contains("scene: SCN_Main", host.Run("send Player EndPlayerDeath\nstep 2"));
            Assert.Equal(Vector3.zero, Player.transform.position);

            // Past the Gump's last stage its touch does nothing to the player.
            host.Run("key Space\nkey Space\nkey Space\nkey Space");
            gump = Find("AI/Gump").transform;
            Teleport(gump.position.x - 1.1f, gump.position.y);
            host.Run("step 2");
            Assert.False(SceneBuilder.Get<bool>(Player, "_isInDanger"));
            Assert.True(Velocity.magnitude < 1f);
        }
    }
}
