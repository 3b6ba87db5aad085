/*
 * Tests of a scene's props: each test builds a TestHost on a scene name, drives objects with the
 * same messages and typed commands the host accepts, and checks component state or the host's
 * printed output. A static constructor first registers two scene builders, "Props" and "Spawners",
 * so TestHost can build them by name. Start adds one "step" after construction, and MovePlayer
 * moves the player and steps physics before any proximity check. The Find, Get and Send helpers
 * address objects under a "Props" root, and in SCN_Main too. Audio output lines pile up over a
 * test, so the audio counts are running totals.
 */
using System;
using System.Linq;
using Host.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>SCN_Main's props, driven as clip, UI and timeline events (the host's `send`) and the player would.</summary>
    public class PropsTests
    {
        /// <summary>
        /// Runs once, before the first PropsTests instance exists, so both names are registered
        /// before any test asks the host for them.
        /// </summary>
        static PropsTests()
        {
            // SCN_Main's props alone, and an AI root with spawners as AIController finds them.
            SceneManager.Register("Props", MainScene.BuildProps);
            // The order of this hierarchy is what the interface test expects: AI, then Radius,
            // then Slithers below Radius, and Vobbles as a second child of AI.
            SceneManager.Register("Spawners", () =>
            {
                GameObject ai = SceneBuilder.Make("AI");
                SceneBuilder.Add<SpawnEnemiesInPosition>(ai);
                SceneBuilder.Add<SceneSwitch>(ai);
                GameObject radius = SceneBuilder.Make("Radius", ai.transform);
                SceneBuilder.Add<SpawnEnemyRandomInRadius>(radius);
                SceneBuilder.Add<SpawnCustomSlithersInPosition>(SceneBuilder.Make("Slithers", radius.transform));
                // Vobbles is switched off, so the lookups that skip inactive objects must leave
                // its spawner out.
                SceneBuilder.Add<SpawnCustomVobblesInPosition>(SceneBuilder.Make("Vobbles", ai.transform)).gameObject.SetActive(false);
            });
        }

        static GameObject Find(string path) => Engine.Find("Props/" + path);
        static T Get<T>(string path) where T : Component => Find(path).GetComponent<T>();
        /// <summary>
        /// Fails the test whenever Messages.Send returns false, rather than letting the call go
        /// unnoticed.
        /// </summary>
        static void Send(string obj, string method, object arg = null) => Assert.True(Messages.Send(Find(obj), method, arg));

        /// <summary>
        /// The single step lets objects spawned at start-up, such as the wall bubbles, exist before
        /// the test looks for them.
        /// </summary>
        static TestHost Start(string scene = "Props")
        {
            var host = new TestHost(scene);
            host.Run("step");
            return host;
        }

        /// <summary>Puts the player at a place and lets the physics step see it there.</summary>
        static void MovePlayer(TestHost host, float x, float y)
        {
            // First throws if no object carries a PlayerController, so the scene must contain a
            // player.
            PlayerController player = Engine.AllObjects().Select(o => o.GetComponent<PlayerController>()).First(p => p != null);
            player.transform.position = new Vector3(x, y, 0f);
            // Zeroing velocity keeps the player where it was put; the three steps then let the
            // physics step see the new position.
            player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            host.Run("step 3");
        }

        /// <summary>
        /// This is a prefix match, so a longer clip name that starts with the same text would also
        /// be counted.
        /// </summary>
        static string[] Audio(TestHost host, string clip) => host.Output.Where(l => l.StartsWith("audio: " + clip)).ToArray();

        [Fact]
        public void AnimationOffsetsStartEachAnimatorAtARandomPhase()
        {
            // Built without Start's step, so the values read come from construction alone.
            using var host = new TestHost("Props");
            Assert.Contains(Get<Animator>("AnimationOffset").AllParameters, p => p.Key == "Offset");
            float offset = Get<Animator>("AnimationOffset").GetFloat("Offset"), phase = Get<Animation>("LegacyAnimationOffset")["Awake"].normalizedTime;
            // A lower bound of 1e-6 rather than 0 makes a phase left at zero fail.
            Assert.InRange(offset, 1e-6f, 1f);
            Assert.InRange(phase, 1e-6f, 1f);
            // Two separate random draws should differ, which a shared or fixed value would not.
            Assert.NotEqual(offset, phase);
        }

        [Fact]
        public void WallProtoFillsItsWallWithStaggeredRowsOfBubbles()
        {
            using var host = Start();
            // Positions are rounded to two decimals and sorted, so float noise and spawn order
            // don't matter; for example i=1, j=3 gives "58.50 -17.30".
            string[] bubbles = Engine.AllObjects().Where(o => o.name == "WallBubble(Clone)")
                .Select(o => $"{o.transform.position.x:F2} {o.transform.position.y:F2}").OrderBy(s => s).ToArray();
            // Length 4.5 gives five rows 0.9 apart, two columns, odd rows half a unit to the right.
            string[] expected = (from i in new[] { 0, 1 } from j in Enumerable.Range(0, 5)
                                 select $"{57f + i + (j % 2) * 0.5f:F2} {-20f + j * 0.9f:F2}").OrderBy(s => s).ToArray();
            // Two columns of five rows make ten bubbles in all.
            Assert.Equal(expected, bubbles);
            Assert.True(Engine.AllObjects().First(o => o.name == "WallBubble(Clone)").activeInHierarchy);
        }

        [Fact]
        public void InitLaysTheEdgeColliderAsAClosedRing()
        {
            using var host = Start();
            // The argument acts as a diameter: 4 gives points at distance 2 from the centre.
            Send("LightCircleEdges", "Init", 4f);
            Vector2[] points = Get<EdgeCollider2D>("LightCircleEdges").points;
            // Sixteen segments plus a last point that repeats the first closes the ring.
            Assert.Equal(17, points.Length);
            Assert.All(points, p => Assert.Equal(2f, p.magnitude, 4));
            // points[4] is 4 of 16 segments round, a quarter turn, so it sits at (0, 2).
            Assert.True(points[0] == new Vector2(2f, 0f) && points[16] == points[0] && points[4] == new Vector2(0f, 2f));
        }

        [Fact]
        public void CinematicOrroWaitsWithStencilSpritesUntilStartedAndTakesTriggers()
        {
            using var host = Start();
            var animator = Get<Animator>("CinematicOrro");
            // After Init the animator stays off and every child sprite uses the stencil material
            // until StartOrroAnimation runs.
            Send("CinematicOrro", "Init", GameManager.instance);
            Assert.False(animator.enabled);
            Assert.All(Find("CinematicOrro").GetComponentsInChildren<SpriteRenderer>(),
                r => Assert.Equal("StencilBasicSprite", r.sharedMaterial.name));
            Send("CinematicOrro", "StartOrroAnimation");
            Send("CinematicOrro", "SetTrigger", "WakeUp");
            Assert.True(animator.enabled);
            // The trigger is sent after the start, and it is recorded once.
            Assert.Equal(new[] { "WakeUp" }, animator.SetTriggers);
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void SceneSwitchLoadsItsSceneAndTheCreditsReturnToTheMenu()
        {
            using var host = Start();
            // The scene name is written into the field before NextScene reads it; the following
            // step lets the load happen.
            SceneBuilder.Set(Get<SceneSwitch>("SceneSwitch"), "SceneName", "EndingScene");
            Send("SceneSwitch", "NextScene");
            host.Run("step");
            Assert.Equal("EndingScene", SceneManager.GetActiveScene().name);
            // Activating EndCredits and stepping is enough to reach MainMenu.
            host.Run("activate EndCredits\nstep"); // the timeline's activation track
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            // Back at the menu, its start button begins a new game.
            host.Run("send MenuController NextScene\nwait 1");
            // Skip(1) drops the one scene line printed before the switch, leaving only the three
            // switches in order.
            Assert.Equal(new[] { "scene: EndingScene", "scene: MainMenu", "scene: SCN_Main" }, host.Output.Where(l => l.StartsWith("scene:")).Skip(1));
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void InterfaceLookupsFindImplementersOnAndBelowAnObjectSkippingInactiveOnes()
        {
            using var host = Start("Spawners");
            GameObject ai = Engine.Find("AI");
            Assert.IsType<SpawnEnemiesInPosition>(ai.GetInterface<IEnemySpawner>());
            // Only AI's own components count here, so the Radius spawner is not included.
            Assert.Single(ai.GetInterfaces<ITriggerable>());
            Assert.Null(ai.GetInterface<IAudioPlayer>());
            // Inactive Vobbles is missing from this list, and the order follows the hierarchy
            // depth-first.
            Assert.Equal(new[] { typeof(SpawnEnemiesInPosition), typeof(SpawnEnemyRandomInRadius), typeof(SpawnCustomSlithersInPosition) },
                ai.GetInterfacesInChildren<IEnemySpawner>().Select(s => s.GetType()));
            // Searching from Radius finds Radius's own component before the Slithers child.
            Assert.IsType<SpawnEnemyRandomInRadius>(Engine.Find("AI/Radius").GetInterfaceInChildren<ITriggerable>());
            // SceneSwitch is a class, not an interface; xUnit's Throws needs exactly
            // SystemException, so a derived exception would fail.
            Assert.Throws<SystemException>(() => ai.GetInterface<SceneSwitch>());
            Assert.Throws<SystemException>(() => ai.GetInterfaces<SceneSwitch>());
            Assert.Throws<SystemException>(() => ai.GetInterfaceInChildren<SceneSwitch>());
            Assert.Throws<SystemException>(() => ai.GetInterfacesInChildren<SceneSwitch>());
        }

        // needs SCN_Main + physics
        [Fact]
        public void WormsPanicWhileThePlayerIsNearAndSoundWithinTheirRadius()
        {
            using var host = Start("SCN_Main");
            var animator = Get<Animator>("WormPanic");
            // At (40, -20) the player is inside the radius, so the worms are not calm and both
            // sounds play once.
            MovePlayer(host, 40f, -20f);
            Assert.False(animator.GetBool("Calm"));
            Send("WormPanic", "PlayHideSound");
            Send("WormPanic", "PlayShowSound");
            Assert.Single(Audio(host, "SFX_AMB_ScaredyWorms_Scared_0"));
            Assert.Single(Audio(host, "SFX_AMB_ScaredyWormsOut_0"));

            // At (40, -30) the player is outside the radius, the worms calm down and the hide
            // sound is held back.
            MovePlayer(host, 40f, -30f);
            Assert.True(animator.GetBool("Calm"));
            Send("WormPanic", "PlayHideSound");
            Assert.Single(Audio(host, "SFX_AMB_ScaredyWorms_Scared_0"));
            // With _useRadius off, the sound plays wherever the player is, bringing the running
            // count to two.
            SceneBuilder.Set(Get<WormPanic>("WormPanic"), "_useRadius", false);
            Send("WormPanic", "PlayHideSound");
            Assert.Equal(2, Audio(host, "SFX_AMB_ScaredyWorms_Scared_0").Length);
        }

        // needs SCN_Main + physics
        [Fact]
        public void AnimationSoundPlaysOnlyWithinItsRadiusAndWhenOn()
        {
            using var host = Start("SCN_Main");
            // (43, -31) lies outside the sound's radius and (43, -25) lies inside it.
            MovePlayer(host, 43f, -31f);
            Send("BulbBounce", "PlayAnimationSound");
            Assert.Empty(Audio(host, "SFX_AMB_BulbBounce_0"));
            MovePlayer(host, 43f, -25f);
            Send("BulbBounce", "PlayAnimationSound");
            Assert.Single(Audio(host, "SFX_AMB_BulbBounce_0"));
            // With _playSound off, even a player inside the radius hears nothing new.
            SceneBuilder.Set(Get<AnimationSoundEvent>("BulbBounce"), "_playSound", false);
            Send("BulbBounce", "PlayAnimationSound");
            Assert.Single(Audio(host, "SFX_AMB_BulbBounce_0"));
        }

        // needs SCN_Main + physics
        [Fact]
        public void APlayerInEitherZoneIsNearAndTheSideLeftLastIsKept()
        {
            using var host = Start("SCN_Main");
            var handler = Get<WallProximityHandler>("WallProximity");
            // x=61 and x=65 sit in the two zones; (63, -26) lies outside both.
            MovePlayer(host, 61f, -20f);
            Assert.True(handler.EntityDetected);
            MovePlayer(host, 65f, -20f);
            Assert.True(handler.EntityDetected);
            MovePlayer(host, 63f, -26f);
            Assert.False(handler.EntityDetected);
            // Leaving last from the x=65 zone sets LastActiveExternal, and leaving from x=61
            // clears it.
            Assert.True(handler.LastActiveExternal);
            MovePlayer(host, 61f, -20f);
            MovePlayer(host, 63f, -26f);
            Assert.False(handler.EntityDetected);
            Assert.False(handler.LastActiveExternal);
        }
    }
}
