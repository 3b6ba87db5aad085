/*
 * Starts SCN_Main in a TestHost and checks its music, ambience and sound effects in three ways:
 * the "audio: clip on source [group]" lines the host logs, the values exposed on the music and
 * ambience mixers, and whether given AudioSources play. Each test builds a fresh host, moves the
 * player or runs host.Run scripts of steps, waits, keys, mouse input and messages, then asserts.
 * host.Run returns only the lines its script logged, while host.Output keeps them all. A volume of
 * 0 is full level and -80 is silence.
 */
using System.Linq;
using Host.Scenes;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;
using Variables;
using Xunit;

namespace Tests
{
    /// <summary>SCN_Main's music, ambience and sound effects, driven by the player's zones and the game's own event calls.</summary>
    public class AudioTests
    {
        /// <summary>
        /// The tests that press Space or the Alpha checkpoint keys pass editor: true; the others
        /// start without it.
        /// </summary>
        static TestHost Start(bool editor = false) => new TestHost("SCN_Main", editor: editor);

        /// <summary>
        /// Zeroing the velocity keeps earlier motion from carrying the player off the spot, and
        /// three frames run with it in place before the caller reads anything.
        /// </summary>
        static void MovePlayer(TestHost host, float x, float y)
        {
            MainScene.Player.transform.position = new Vector3(x, y, 0f);
            MainScene.Player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            host.Run("step 3");
        }

        /// <summary>
        /// GetFloat returns false for a name the mixer does not expose, so a wrong parameter name
        /// fails here instead of comparing whatever the out value holds.
        /// </summary>
        static float Vol(AudioMixer mixer, string name)
        {
            Assert.True(mixer.GetFloat(name, out float value));
            return value;
        }

        static float Music(string name) => Vol(MainScene.MusicMixer, name);
        /// <summary>
        /// Slots index AudioVariables.AMBIENCEVOLUMENAMES; the tests read slots 0 to 5.
        /// </summary>
        static float Amb(int slot) => Vol(MainScene.AmbienceMixer, AudioVariables.AMBIENCEVOLUMENAMES[slot]);
        static float[] Layers() => AudioVariables.ZONE1VOLUMENAMES.Select(Music).ToArray();
        static AudioSource Source(string path) => Engine.Find(path).GetComponent<AudioSource>();
        /// <summary>
        /// Matching is by prefix, so a clip name without its number, such as
        /// SFX_AMB_WallStoneBreak, catches every numbered variant, and a name followed by " on
        /// Source" pins the source too.
        /// </summary>
        static string[] Played(System.Collections.Generic.IEnumerable<string> lines, string clip) => lines.Where(l => l.StartsWith("audio: " + clip)).ToArray();

        [Fact]
        public void StartOpensTheZoneBussesStartsTheSilentLayersAndWiresEverySource()
        {
            using var host = Start();
            // Each zone-one layer must log exactly one start at load, although every layer volume
            // reads -80: the layers play silent while both zone busses sit at 0.
            foreach (string layer in new[] { "Zone1Base", "Zone1Layer02", "Zone1Layer03", "Zone1Vobble" })
                Assert.Single(host.Output, $"audio: MUS_{layer} on {layer} [Music_{layer}]");
            Assert.Single(host.Output, "audio: AMB_HeartBeat on Ambience [Amb_HeartBeat]");
            Assert.Equal(new[] { 0f, 0f }, AudioVariables.MUSICZONEVOLUMENAMES.Select(Music));
            Assert.Equal(new[] { -80f, -80f, -80f, -80f }, Layers());
            Assert.All(Enumerable.Range(0, 6), i => Assert.Equal(-80f, Amb(i)));

            // Seven trigger components of either kind sit under Audio/Zones, and each one's
            // private _audioController, read by name, must be the scene's AudioController.
            var zones = Engine.Find("Audio/Zones").GetComponentsInChildren<Component>()
                .Where(c => c is MusicTrigger || c is AmbienceTrigger).ToArray();
            Assert.Equal(7, zones.Length);
            Assert.All(zones, z => Assert.Same(MainScene.Audio, SceneBuilder.Get<AudioController>(z, "_audioController")));
            AudioSource[] own = MainScene.Player.GetComponents<AudioSource>();
            Assert.Equal(3, own.Length);
            Assert.All(own, s => Assert.True(!s.playOnAwake && s.spatialBlend == 0.75f && s.outputAudioMixerGroup.name == "SFX_Player"));
            // Pool sources under the AudioController must be named Sound0 to Sound9 in child
            // order; sources with other names are filtered out before the comparison.
            Assert.Equal(Enumerable.Range(0, 10).Select(i => "Sound" + i),
                MainScene.Audio.GetComponentsInChildren<AudioSource>().Select(s => s.name).Where(n => n.StartsWith("Sound")));
        }

        [Fact]
        public void FirstZoneLayersFollowTheStageZonesTheFightingVobblesAndTheOrroWall()
        {
            using var host = Start();
            // At x 60 only the base layer is up after 0.7 s, and at x 90 the first three are. Back
            // at x 30, the three sit mid-fade between -22 and -20 after 1 s and reach -80 by 4.1
            // s.
            MovePlayer(host, 60f, 0f);
            host.Run("wait 0.7");
            Assert.Equal(new[] { 0f, -80f, -80f, -80f }, Layers());
            MovePlayer(host, 90f, 0f);
            host.Run("wait 0.7");
            Assert.Equal(new[] { 0f, 0f, 0f, -80f }, Layers());
            MovePlayer(host, 30f, 0f);
            host.Run("wait 1");
            Assert.All(Layers().Take(3), v => Assert.InRange(v, -22f, -20f));
            host.Run("wait 3.1");
            Assert.Equal(new[] { -80f, -80f, -80f, -80f }, Layers());

            // Combat is counted, not flagged: after two true calls, one false keeps
            // volVobbleMaster at 0. Only the second false brings it to -80 within 0.35 s.
            host.Run("send AI UpdateVobbleCombat true\nsend AI UpdateVobbleCombat true\nwait 0.27");
            Assert.Equal(0f, Music("volVobbleMaster"));
            host.Run("send AI UpdateVobbleCombat false\nwait 0.5");
            Assert.Equal(0f, Music("volVobbleMaster"));
            host.Run("send AI UpdateVobbleCombat false\nwait 0.35");
            Assert.Equal(-80f, Music("volVobbleMaster"));

            Assert.True(Source("Audio/Music/Zone1Base").isPlaying);
            // OrroWall fades the stage 1-2-3 bus. At 0.3 s it sits between -40 and -30 with
            // Zone1Base still playing; by 0.7 s it is at -80 and the first four sources under
            // Audio/Music have stopped.
            host.Run("send GameManager TriggerGameEvent OrroWall\nwait 0.3");
            Assert.InRange(Music("volStage_1_2_3"), -40f, -30f);
            Assert.True(Source("Audio/Music/Zone1Base").isPlaying);
            host.Run("wait 0.4");
            Assert.Equal(-80f, Music("volStage_1_2_3"));
            Assert.All(Engine.Find("Audio/Music").GetComponentsInChildren<AudioSource>().Take(4), s => Assert.False(s.isPlaying));
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void ChaseMusicCrossfadesWithTheStealthTrackAndFollowsTheFightWalls()
        {
            using var host = Start(editor: true);
            AudioSource chase = Source("Audio/Music/OrroChase"), stealth = Source("Audio/Music/OrroStealth");
            // The first true call logs only the chase track's start and brings volOrroChase to 0.
            Assert.Equal(new[] { "audio: MUS_OrroChase on OrroChase [Music_OrroChase]" }, host.Run("send AI UpdateOrroChaseAudio true"));
            Assert.Equal(0f, Music("volOrroChase"));
            // A false call crossfades back. After 2 s stealth is at 0 and chase is still playing
            // near -40; 2.1 s later chase is at -80 and stopped.
            host.Run("send AI UpdateOrroChaseAudio false\nwait 2");
            Assert.Equal(0f, Music("volOrroStealth"));
            Assert.InRange(Music("volOrroChase"), -42f, -38f);
            Assert.True(chase.isPlaying);
            host.Run("wait 2.1");
            Assert.Equal(-80f, Music("volOrroChase"));
            Assert.False(chase.isPlaying);
            Assert.Single(Played(host.Run("send GameManager TriggerGameEvent ExitOrroCave"), "MUS_OrroStealth on OrroStealth"));
            Assert.True(stealth.isPlaying);

            // From checkpoint 4 (past the cave's exit, the stealth track on) the player dashes west through
            // the four fight walls with Orro after it: each break moves the chase on to that wall's part.
            Assert.Single(Played(host.Run("key Alpha5\nmouse 100 540"), "MUS_OrroStealth on OrroStealth"));
            chase = Source("Audio/Music/OrroChase");
            stealth = Source("Audio/Music/OrroStealth");
            for (int wall = 1; wall <= 4; wall++)
            {
                // The first wall is dashed at once and each later one after 2.7 s. Every break
                // must log one WallStoneBreak line and put chase.time within 0.5 s past
                // CHASEMUSICSTARTTIME[wall], so that array is read at indexes 1 to 4.
                var lines = host.Run((wall == 1 ? "" : "wait 2.7\n") + "click right\nwait 0.3\nhold left");
                Assert.Single(Played(lines, "SFX_AMB_WallStoneBreak"));
                Assert.InRange(chase.time, AudioVariables.CHASEMUSICSTARTTIME[wall], AudioVariables.CHASEMUSICSTARTTIME[wall] + 0.5f);
            }
            Assert.Equal(0f, Music("volOrroChase"));
            Assert.True(stealth.isPlaying);

            // NurseryWall ends the Orro stage: 0.7 s later its bus is at -80 and neither track
            // plays.
            host.Run("send GameManager TriggerGameEvent NurseryWall\nwait 0.7");
            Assert.Equal(-80f, Music("volStage_Orro"));
            Assert.False(chase.isPlaying || stealth.isPlaying);
        }

        [Fact]
        public void AmbienceFadesWithTheZonesAndTheNurseryMovesOnPastBlastocyst()
        {
            using var host = Start(editor: true);
            // Slot 0 is up within 0.7 s. At x 60 it is fading (between -22 and -20 after 1 s)
            // while slot 1 is already at 0.
            host.Run("wait 0.7");
            Assert.Equal(0f, Amb(0));
            MovePlayer(host, 60f, 0f);
            host.Run("wait 1");
            Assert.InRange(Amb(0), -22f, -20f);
            Assert.Equal(0f, Amb(1));

            // At (0, -26), only slots 0 and 2 are up after 4 s.
            MovePlayer(host, 0f, -26f);
            host.Run("wait 4");
            Assert.Equal(new[] { 0f, -80f, 0f, -80f, -80f, -80f }, Enumerable.Range(0, 6).Select(Amb));
            host.Run("key Space\nkey Space\nkey Space\nwait 1");
            Assert.Equal(0f, Amb(2));
            // Three Space presses leave slot 2 up; after the fourth and 4.1 s, the level has moved
            // from slot 2 to slot 3.
            host.Run("key Space\nwait 4.1");
            Assert.Equal(new[] { 0f, -80f, -80f, 0f, -80f, -80f }, Enumerable.Range(0, 6).Select(Amb));
        }

        [Fact]
        public void StageMusicStartsWithTheFirstSiblingChangesAtFetusAndInfantAndStopsWithTheOrb()
        {
            using var host = Start(editor: true);
            Assert.Equal(new[] { "audio: MUS_Zone5Sibling on Zone5Sibling [Music_Zone5Sibling]" }, host.Run("send AI SiblingEaten true"));
            // Only the first SiblingEaten starts the Zone5Sibling track; the second logs nothing.
            Assert.Empty(host.Run("send AI SiblingEaten true"));
            // Four Space presses log four evolve clips on the player, then MUS_ReachFetus on the
            // Zone5Sibling source. One more press a second later logs the fifth clip and
            // MUS_ReachInfant, restarting that source under 0.05 s.
            Assert.Equal(new[] { "audio: SFX_Player_Evolve_01 on Player [SFX_Player]", "audio: SFX_Player_Evolve_02 on Player [SFX_Player]",
                "audio: SFX_Player_Evolve_03 on Player [SFX_Player]", "audio: SFX_Player_Evolve_04 on Player [SFX_Player]",
                "audio: MUS_ReachFetus on Zone5Sibling [Music_Zone5Sibling]" }, host.Run("key Space\nkey Space\nkey Space\nkey Space"));
            Assert.Equal(new[] { "audio: SFX_Player_Evolve_05 on Player [SFX_Player]", "audio: MUS_ReachInfant on Zone5Sibling [Music_Zone5Sibling]" },
                host.Run("wait 1\nkey Space"));
            AudioSource zone5 = Source("Audio/Music/Zone5Sibling");
            Assert.True(zone5.isPlaying && zone5.time < 0.05f);

            // OrbEaten stops the stage track and every source on Audio/Ambience.
            host.Run("send GameManager OrbEaten");
            Assert.False(zone5.isPlaying);
            Assert.All(Engine.Find("Audio/Ambience").GetComponents<AudioSource>(), s => Assert.False(s.isPlaying));

            // Loading checkpoint 3 with Alpha4 sets the Blastocyst stage without logging any
            // evolve clip.
            Assert.Empty(Played(host.Run("key Alpha4\nstep"), "SFX_Player_Evolve"));
            Assert.Equal(StageState.Blastocyst, GameManager.instance.stageState);
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void SoundEffectsTakeTheirClipGroupAndPlaceFromThePoolAndThePlayerCutsItsOwn()
        {
            using var host = Start();
            MovePlayer(host, 12f, 0f);
            // Aiming right and dashing from x 12, the dash clip must play on the player's own
            // source and the wall break on pool source Sound0 in SFX_Environment.
            var dash = host.Run("mouse 1900 540\nclick right\nstep 10");
            Assert.Single(Played(dash, "SFX_PLR_Dash_0"), l => l.EndsWith(" on Player [SFX_Player]"));
            Assert.Single(Played(dash, "SFX_AMB_WallStoneBreak_0"), l => l.EndsWith(" on Sound0 [SFX_Environment]"));
            // An immediate second dash logs the unavailable clip; it plays on the player's second
            // source while the third stays silent.
            Assert.Single(Played(host.Run("click right"), "SFX_PLR_Dash_Unavailable on Player [SFX_Player]"));
            AudioSource[] own = MainScene.Player.GetComponents<AudioSource>();
            Assert.True(own[1].isPlaying && own[1].clip.name == "SFX_PLR_Dash_Unavailable" && !own[2].isPlaying);

            GameManager game = GameManager.instance;
            // The next pool source, Sound1, takes the Orro attack, with full 3D blend and moved to
            // the given point.
            game.PlaySFX3D(SFXTypes.Orro, SFXActions.Attack, new Vector3(5f, 6f, 0f));
            AudioSource sound1 = Source("Audio/Sound1");
            Assert.Matches(@"^audio: Orro_Chomp_\d+ on Sound1 \[SFX_Orro\]$", host.Output.Last());
            Assert.True(sound1.spatialBlend == 1f && sound1.transform.position == new Vector3(5f, 6f, 0f));
            // The log's last line is unchanged, so the Gump swallow logged nothing.
            game.PlaySFX2D(SFXTypes.Gump, SFXActions.Swallow);
            Assert.StartsWith("audio: Orro_Chomp_", host.Output.Last());

            // away is 5 units from the player (3-4-5), 25 squared. Radius 24 logs nothing and
            // radius 25 plays the bounce, so the boundary the test pins falls at the squared
            // distance.
            Vector3 player = MainScene.Player.transform.position, away = player + new Vector3(3f, 4f, 0f);
            game.PlaySFX3DInPlayerRadius(SFXTypes.Prop, SFXActions.Bounce, away, 24f);
            Assert.StartsWith("audio: Orro_Chomp_", host.Output.Last());
            game.PlaySFX3DInPlayerRadius(SFXTypes.Prop, SFXActions.Bounce, away, 25f);
            Assert.Matches(@"^audio: SFX_AMB_BulbBounce_0\d on Sound2 \[SFX_Environment\]$", host.Output.Last());

            // Seven UI moves fill Sound3 to Sound9 while Sound0 still holds the wall break. The
            // next effect wraps round to Sound0 as SFX_UI with spatialBlend back to 0.
            for (int i = 3; i < 10; i++) game.PlaySFX2D(SFXTypes.UI, SFXActions.Move);
            Assert.True(Source("Audio/Sound9").isPlaying && Source("Audio/Sound0").clip.name.StartsWith("SFX_AMB_WallStoneBreak"));
            game.PlaySFX2D(SFXTypes.UI, SFXActions.StartAttack);
            Assert.Equal("audio: SFX_UI_Confirm on Sound0 [SFX_UI]", host.Output.Last());
            Assert.Equal(0f, Source("Audio/Sound0").spatialBlend);
        }

        [Fact]
        public void CheckpointLoadsSilenceTheFirstZoneFromFourAndTheChaseFromFive()
        {
            using var host = Start(editor: true);
            // Alpha4 loads checkpoint 3: the first zone bus stays at 0 and Zone1Base keeps
            // playing.
            host.Run("key Alpha4\nstep");
            Assert.Equal(0f, Music("volStage_1_2_3"));
            Assert.True(Source("Audio/Music/Zone1Base").isPlaying);

            // Checkpoint 4 (key Alpha5) also places Orro, which the creatures part adds.
            host.Run("key Alpha6\nstep");
            Assert.Equal(-80f, Music("volStage_1_2_3"));
            Assert.Equal(-80f, Music("volStage_Orro"));
            Assert.All(Engine.Find("Audio/Music").GetComponentsInChildren<AudioSource>().Take(5), s => Assert.False(s.isPlaying));
            host.Run("wait 1");
            Assert.Equal(-80f, Music("volStage_Orro"));
            Assert.Empty(host.Errors);
        }
    }
}
