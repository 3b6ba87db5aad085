/*
 * Runs SCN_Main in a TestHost and checks creature behaviour and spawning: wandering and fleeing,
 * eating and bursting, grabbing joints, Orro's routes and the spawners' caps. Start can reload a
 * checkpoint by its Alpha key. Helpers read private fields by name through SceneBuilder.Get,
 * gather components from active objects and set a body at rest before running frames. Tests drive
 * the scene with host.Run scripts and GameManager events, then assert on fields, animator
 * triggers, velocities and logged audio lines. A destroyed creature is checked with == null on the
 * reference kept from before.
 */
using System.Collections;
using System.Linq;
using Host;
using Host.Scenes;
using UnityEngine;
using UnityEngine.Experimental.U2D.IK;
using UnityEngine.StandIn;
using Variables;
using Xunit;
using static Host.Scenes.MainScene;

namespace Tests
{
    /// <summary>SCN_Main's creatures and spawners (MainScene.Creatures.cs), run through the host.</summary>
    public class CreatureTests
    {
        /// <summary>SCN_Main, restarted at a checkpoint by the editor's key for it.</summary>
        static TestHost Start(int checkpoint = -1, bool editor = false)
        {
            // A checkpoint forces editor mode; Start(2), for instance, runs "key Alpha3" then one
            // step, while the default -1 reloads nothing.
            var host = new TestHost("SCN_Main", editor: editor || checkpoint >= 0);
            if (checkpoint >= 0) host.Run($"key Alpha{checkpoint + 1}\nstep");
            return host;
        }

        static GameObject Obj(string path) => GameHost.FindObject(path);
        static T Part<T>(string path) where T : Component => Obj(path).GetComponent<T>();
        static T Field<T>(object target, string name) => SceneBuilder.Get<T>(target, name);
        /// <summary>
        /// Only objects active in the hierarchy count, so inactive creatures are left out; an
        /// object with two such components yields both.
        /// </summary>
        static T[] All<T>() where T : Component => Engine.AllObjects().Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToArray();
        /// <summary>
        /// Counts objects by name, active or not.
        /// </summary>
        static int Count(string name) => Engine.AllObjects().Count(o => o.name == name);
        static Vector2 V(Component c) => c.GetComponent<Rigidbody2D>().velocity;
        static void Event(GameTriggers trigger) => GameManager.instance.TriggerGameEvent(trigger);
        /// <summary>
        /// Way points come out with their group, as in Stage2/WP2.
        /// </summary>
        static string Name(Component c) => c.transform.parent.name + "/" + c.name;

        /// <summary>Sets an object (the player, a creature) at a place at rest and runs frames.</summary>
        static void Put(TestHost host, Component c, float x, float y, int steps = 1)
        {
            c.transform.position = new Vector3(x, y, 0f);
            // Velocity is zeroed only where a Rigidbody2D exists; the position is set either way.
            if (c.GetComponent<Rigidbody2D>() != null) c.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            host.Run("step " + steps);
        }

        [Fact]
        public void LevelStartsItsCreaturesAndWayPointQueriesMeasureFromTheGivenPosition()
        {
            using var host = Start();
            // Every active EnemyController must be in the AI's _spawnedEnemies list, and six
            // spawners must be registered.
            Assert.Equal(All<EnemyController>().Length, Field<IList>(AI, "_spawnedEnemies").Count);
            Assert.Equal(6, Field<IList>(AI, "_enemySpawners").Count);
            var at = new Vector3(60f, 0f);
            Assert.Equal("Stage3/WP0", Name(AI.GetClosestWayPoint(new Vector3(97f, 1f))));
            // From (60, 0), asking only for Stage4 and asking for anything but Stage2 both give
            // Stage4/WP1.
            Assert.Equal("Stage4/WP1", Name(AI.GetClosestWayPoint(at, WayPointIDs.Stage4)));
            Assert.Equal("Stage4/WP1", Name(AI.GetClosestWayPointWithoutID(at, WayPointIDs.Stage2)));
            // Directions count from the given position, not from the AI object at the origin; of the
            // points to the west the closest wins.
            Assert.Equal("Stage2/WP2", Name(AI.GetClosestInDirection(at, Vector3.left, WayPointIDs.Stage2)));
            // Without an ID filter, the westward query from (60, 0) still gives Stage2/WP2.
            Assert.Equal("Stage2/WP2", Name(AI.GetClosestInPositionAndDirection(at, Vector3.left)));
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void EatenCreaturesAreDrawnInAndBurstPartByPart()
        {
            using var host = Start(editor: true);
            var spawner = Part<SpawnEnemyRandomInRadius>("AI/NotySpawner");
            int spawned = Field<int>(spawner, "_spawnedEnemies");
            NotyController noty = Part<NotyController>("NotyTemplate(Clone)");
            // One step with the player 0.8 to the noty's right moves its Body to DeadLayer. Within
            // a second the small eat sound plays, the noty is destroyed and the spawner's count
            // drops by one.
            Put(host, Player, noty.transform.position.x + 0.8f, noty.transform.position.y);
            Assert.Equal(DeadLayer, noty.transform.Find("Body").gameObject.layer);
            Assert.Contains(host.Run("wait 1"), l => l.StartsWith("audio: Player_Eat_Small"));
            Assert.True(noty == null);
            Assert.Equal(spawned - 1, Field<int>(spawner, "_spawnedEnemies"));

            // Two Space presses, the key that logs evolve clips in AudioTests, come before the
            // vobble is tried.
            host.Run("key Space\nkey Space");
            VobbleController vobble = All<VobbleController>()[0];
            Transform[] parts = Field<Transform[]>(vobble, "_vobbleBody");
            int nutrients = Field<int>(Player, "_nutrients");
            Put(host, Player, parts[0].position.x, parts[0].position.y + 1f);
            // Within 2 s each body part logs its own big eat sound and leaves its own VobbleGibs
            // clone, and the player gains 20 nutrients for the whole vobble.
            Assert.Equal(parts.Length, host.Run("wait 2").Count(l => l.StartsWith("audio: Player_Eat_Big")));
            Assert.True(vobble == null);
            Assert.Equal(parts.Length, Count("VobbleGibs(Clone)"));
            Assert.Equal(nutrients + 20, Field<int>(Player, "_nutrients"));
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void NotyFleesAndPanicsOnlyAtFearedCreatures()
        {
            using var host = Start();
            NotyController noty = Part<NotyController>("AI/Noty");
            Animator animator = noty.GetComponent<Animator>();
            Assert.StartsWith("Noty_", noty.GetComponent<SpriteRenderer>().sprite.name);
            // Thirty frames with the player at (4, 3) push the noty east past x 6.3 at over 1
            // unit/s, without panic.
            Put(host, Player, 4f, 3f, 30);
            Assert.True(noty.transform.position.x > 6.3f && V(noty).x > 1f && !animator.GetBool("InPanic"));
            Put(host, Player, 0f, -8f);
            // The player is moved off first, so only an Ubb 2 above the noty is near; within three
            // frames InPanic is set and the noty stays unrotated.
            Put(host, Part<UbbController>("AI/Ubb"), noty.transform.position.x, noty.transform.position.y + 2f, 3);
            Assert.True(animator.GetBool("InPanic"));
            Assert.Equal(0f, noty.transform.eulerAngles.z);
        }

        [Fact]
        public void NootyAndSiblingsWanderFleeWhatTheyFearAndTheSiblingCuePlaysOnce()
        {
            using var host = Start(editor: true);
            NootyController nooty = Part<NootyController>("AI/Nooty");
            Animator animator = Part<Animator>("AI/Nooty/Body");
            // host.Run(...) != null is always true and only makes the 0.1 s wait run inside the
            // Select before the field is read. Over 8 s the nooty must be seen both moving at
            // random and not, and must have blinked.
            var turns = Enumerable.Range(0, 80).Select(i => host.Run("wait 0.1") != null && Field<bool>(nooty, "_isRandomMoving")).ToArray();
            Assert.True(turns.Contains(true) && turns.Contains(false) && animator.IsTriggerSet("Blink"));
            Put(host, nooty, 26f, 0f);
            // With the player 3 east for 30 frames, the nooty is surprised and moves west faster
            // than 1, its right axis pointing against its velocity (dot above 0.9).
            Put(host, Player, 29f, 0f, 30);
            Assert.True(animator.GetBool("Surprised") && V(nooty).x < -1f && Vector2.Dot(nooty.transform.right, -V(nooty).normalized) > 0.9f);

            // The Zygote sibling fears only bigger stages: it wanders by a Zygote and flees a FourCell.
            SiblingsController sibling = Part<SiblingsController>("AI/ZygoteSibling");
            Put(host, sibling, -6f, -3f);
            // Beside a Zygote player 2.5 east, the sibling stays near x -6 for 60 frames; one
            // Space later it has moved west past -6.5.
            Put(host, Player, -3.5f, -3f, 60);
            Assert.True(sibling.transform.position.x > -6.2f);
            host.Run("key Space\nwait 1");
            Assert.True(sibling.transform.position.x < -6.5f);
            // After two more presses the player waits 1 east of the sibling; NurseryWall brings
            // the next sibling, taken as the first active one.
            host.Run("key Space\nkey Space");
            Put(host, Player, sibling.transform.position.x + 1f, sibling.transform.position.y, 60);
            Event(GameTriggers.NurseryWall);
            host.Run("step");
            SiblingsController next = All<SiblingsController>()[0];
            Put(host, Player, next.transform.position.x + 0.9f, next.transform.position.y, 60);
            // Both siblings are eaten, logging two Player_Hurt_Egg sounds, but the sibling music
            // starts only once.
            Assert.True(sibling == null && next == null);
            Assert.Equal(2, host.Output.Count(l => l.StartsWith("audio: Player_Hurt_Egg")));
            Assert.Single(host.Output, l => l.StartsWith("audio: MUS_Zone5Sibling"));
        }

        [Fact]
        public void UbbHuntsHoldsAndThrowsThePlayerOnItsBounceEvent()
        {
            using var host = Start();
            UbbController ubb = Part<UbbController>("AI/Ubb");
            Animator animator = Part<Animator>("AI/Ubb/Body");
            Put(host, ubb, 40f, -8f);
            Put(host, Player, 36f, -8f);
            // Steps until the Ubb moves at 3 or more, at most 120 frames; it must then be in
            // impulse cooldown with its up axis within 6 degrees of the player.
            for (int i = 0; i < 120 && V(ubb).magnitude < 3f; i++) host.Run("step");
            Assert.True(Field<bool>(ubb, "_inImpulseCooldown"));
            Assert.InRange(Vector3.Angle(ubb.transform.up, Player.transform.position - ubb.transform.position), 0f, 6f);
            // Up to 180 more frames for the grab: a FixedJoint2D on the Ubb connected to the
            // player, with Bounce triggered.
            for (int i = 0; i < 180 && ubb.GetComponent<FixedJoint2D>() == null; i++) host.Run("step");
            Assert.Equal(Player.GetComponent<Rigidbody2D>(), ubb.GetComponent<FixedJoint2D>().connectedBody);
            Assert.True(animator.IsTriggerSet("Bounce"));

            // BounceEvent is sent to the body as its clip would send it. The bounce sound plays,
            // the joint goes, the player leaves at 10 to 15.1, and _hasBounced stays set until
            // DoneBounce 1.1 s later.
            Assert.Contains(host.Run("send AI/Ubb/Body BounceEvent\nstep"), l => l.StartsWith("audio: Ubb_Bounce"));
            Assert.Null(ubb.GetComponent<FixedJoint2D>());
            Assert.InRange(V(Player).magnitude, 10f, 15.1f);
            Assert.True(Field<bool>(ubb, "_hasBounced"));
            host.Run("wait 1.1");
            Assert.True(!Field<bool>(ubb, "_hasBounced") && animator.IsTriggerSet("DoneBounce"));
        }

        [Fact]
        public void UbbEatsOneNotyAtATimeAndUbbleHoldsAnything()
        {
            using var host = Start(2);
            UbbController ubb = Part<UbbController>("AI/Ubb");
            NotyController[] notys = All<NotyController>().Take(2).ToArray();
            Put(host, ubb, 40f, -8f);
            Put(host, Player, 40f, -4f);
            notys[1].transform.position = new Vector3(39.05f, -8f);
            // The noty put last, with a step, at 40.95 is the one taken: its Body goes to
            // DeadLayer while the one at 39.05 keeps layer 0, and the Ubb eats without holding the
            // player above it.
            Put(host, notys[0], 40.95f, -8f);
            Assert.Equal(new[] { DeadLayer, 0 }, notys.Select(n => n.transform.Find("Body").gameObject.layer));
            Assert.True(Field<bool>(ubb, "_isEating") && ubb.GetComponent<FixedJoint2D>() == null);
            host.Run("wait 1");
            // A second later that noty is gone, Eat was triggered and _isEating is cleared.
            Assert.True(notys[0] == null && Part<Animator>("AI/Ubb/Body").IsTriggerSet("Eat") && !Field<bool>(ubb, "_isEating"));

            // With its eater gone, a creature being eaten bursts at once.
            Put(host, Player, 40f, -4f);
            Put(host, notys[1], 39.05f, -8f);
            Object.Destroy(ubb.gameObject);
            host.Run("step 3");
            Assert.True(notys[1] == null);

            // MorulaWall brings an Ubble. A nooty 0.8 to its right is held by its joint, and a
            // BounceEvent on the Ubble's body frees it and throws it faster than 10.
            Event(GameTriggers.MorulaWall);
            UbbleController ubble = All<UbbleController>()[0];
            NootyController nooty = Part<NootyController>("AI/Nooty");
            Put(host, nooty, ubble.transform.position.x + 0.8f, ubble.transform.position.y);
            Assert.Equal(nooty.GetComponent<Rigidbody2D>(), ubble.GetComponent<FixedJoint2D>().connectedBody);
            host.Run("send UbbleTemplate(Clone)/Body BounceEvent\nstep");
            Assert.True(ubble.GetComponent<FixedJoint2D>() == null && V(nooty).magnitude > 10f);
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void GumpReboundsAndGumpSuckerChasesFleesAndTakesItsEyesAlong()
        {
            using var host = Start(editor: true);
            GumpController gump = Part<GumpController>("AI/Gump");
            // At rest it picks a new heading, any way round.
            Vector2[] headings = Enumerable.Range(0, 12).Select(_ => { Put(host, gump, 96f, -6f, 2); return V(gump); }).ToArray();
            Assert.All(headings, v => Assert.True(Mathf.Abs(v.magnitude - 2f) < 1e-3f));
            Assert.True(headings.Any(v => v.x < 0f) && headings.Any(v => v.y < 0f));
            // The player 1.1 east makes the Gump rebound west faster than 1.9 and puff.
            Put(host, Player, gump.transform.position.x + 1.1f, gump.transform.position.y, 2);
            Assert.True(V(gump).x < -1.9f && Part<Animator>("AI/Gump/Body").IsTriggerSet("Puff"));

            GumpSuckerController sucker = All<GumpSuckerController>()[0];
            var eyes = Field<EnemyController[]>(sucker, "_suckerEyes");
            var plain = Field<Transform[]>(sucker, "_basicEyes");
            // Each of the two eye slots shows exactly one of its sucker eye and its plain eye, and
            // every sucker eye shown is a registered spawned enemy.
            Assert.All(new[] { 0, 1 }, i => Assert.NotEqual(eyes[i].gameObject.activeSelf, plain[i].gameObject.activeSelf));
            EnemyController[] live = eyes.Where(e => e.gameObject.activeSelf).ToArray();
            Assert.All(live, e => Assert.Contains(e, Field<IList>(AI, "_spawnedEnemies").Cast<EnemyController>()));
            Put(host, sucker, 88f, -4f);
            // With the player 5 east, the sucker chases east above 2.4; three Space presses later
            // it flees west as fast.
            Put(host, Player, 93f, -4f, 2);
            Assert.True(V(sucker).x > 2.4f);
            host.Run("key Space\nkey Space\nkey Space\nstep 2");
            Assert.True(V(sucker).x < -2.4f);
            // Eaten after 90 frames beside the player, the sucker takes its live eyes with it.
            Put(host, Player, sucker.transform.position.x + 1f, sucker.transform.position.y, 90);
            Assert.True(sucker == null);
            Assert.All(live, e => Assert.True(e == null));
        }

        [Fact]
        public void VobblePatrolsAttacksOnItsClipEventsAndFleesAPlayerTooBig()
        {
            using var host = Start(1, editor: true);
            VobbleController vobble = Part<VobbleController>("VobbleTemplate(Clone)");
            Transform head = Field<Transform[]>(vobble, "_vobbleBody")[0];
            // Bodies have 3 to 5 parts, and at least one vobble has 4.
            Assert.InRange(Field<Transform[]>(vobble, "_vobbleBody").Length, 3, 5);
            Assert.Contains(All<VobbleController>(), v => Field<Transform[]>(v, "_vobbleBody").Length == 4);
            AIWayPoint point = Field<AIWayPoint>(vobble, "_currentWayPoint");
            // Waits up to 300 frames for the way point to change; the new one must be a neighbour
            // of the old.
            for (int i = 0; i < 300 && Field<AIWayPoint>(vobble, "_currentWayPoint") == point; i++) host.Run("step");
            Assert.Contains(Field<AIWayPoint>(vobble, "_currentWayPoint"), point.neighbours);

            Animator animator = Part<Animator>("VobbleTemplate(Clone)/Sprite");
            // The AI's _vobbleInCombat must equal the number of vobbles with _inCombat set,
            // checked as combat starts and as it ends.
            bool Counted() => Field<int>(AI, "_vobbleInCombat") == All<VobbleController>().Count(v => Field<bool>(v, "_inCombat"));
            // The player 3 ahead of the head starts Attacking and combat; 1.1 s later StartAttack
            // and OpenMouth are set.
            Put(host, Player, head.position.x + 3f, head.position.y, 2);
            Assert.Equal(VobbleState.Attacking, Field<VobbleState>(vobble, "_state"));
            Assert.True(Field<bool>(vobble, "_inCombat") && Counted());
            host.Run("wait 1.1");
            Assert.True(animator.IsTriggerSet("StartAttack") && animator.IsTriggerSet("OpenMouth"));
            // With the player moved 20 away, AttackEvent still lunges the head above 10;
            // FinishAttackEvent after 2.1 s triggers Munch, logs a Vobble_ sound and ends combat.
            Put(host, Player, head.position.x + 20f, head.position.y);
            host.Run("send VobbleTemplate(Clone)/Sprite AttackEvent");
            Assert.True(V(head).magnitude > 10f);
            var lines = host.Run("wait 2.1\nsend VobbleTemplate(Clone)/Sprite FinishAttackEvent\nstep 2");
            Assert.True(animator.IsTriggerSet("Munch") && lines.Any(l => l.StartsWith("audio: Vobble_")));
            Assert.True(!Field<bool>(vobble, "_inCombat") && Counted());

            // A Morula is too big: seen, it is fled; lost, the way point most away from it is taken.
            host.Run("key Space");
            // Seen 5 ahead for 30 frames, the head flees west faster than 4.1; lost at 30 ahead,
            // the vobble returns to Basic.
            Put(host, Player, head.position.x + 5f, head.position.y, 30);
            Assert.True(V(head).x < -4.1f);
            Put(host, Player, head.position.x + 30f, head.position.y, 2);
            Assert.Equal(VobbleState.Basic, Field<VobbleState>(vobble, "_state"));
            // The expected point is the Stage2 way point whose direction from the head makes the
            // smallest angle with west, the side away from the player.
            Assert.Equal(All<AIWayPoint>().Where(w => w.wayPointID == WayPointIDs.Stage2)
                .OrderBy(w => Vector2.Angle(Vector2.left, w.transform.position - head.position)).First(), Field<AIWayPoint>(vobble, "_currentWayPoint"));
        }

        [Fact]
        public void SlitherSuckerChasesLatchesOnAndLetsGoWhenPulled()
        {
            using var host = Start(1);
            var slither = Part<SlitherSuckerController>("SlitherTemplate(Clone)");
            Transform target = Field<Transform>(slither, "_targetPosition");
            // Three to five bones; the FABRIK solver is registered with the AI's IKManager2D, its
            // first chain aimed at _targetPosition.
            Assert.InRange(slither.GetComponentsInChildren<Transform>().Count(b => b.name.StartsWith("SlitherSuckerBone")), 3, 5);
            var solver = slither.GetComponent<FabrikSolver2D>();
            Assert.Contains(solver, Part<IKManager2D>("AI").solvers);
            Assert.Equal(target, solver.GetChain(0).target);

            // The player 2 east and 1 up sets state Player and moves the target east; at 0.7 east
            // it latches on, Attached, and the AI reports a revealed target.
            Put(host, Player, target.position.x + 2f, target.position.y + 1f, 3);
            Assert.Equal(SlitherSuckerState.Player, Field<SlitherSuckerState>(slither, "_state"));
            Assert.True(V(target).x > 0f);
            Put(host, Player, target.position.x + 0.7f, target.position.y, 2);
            Assert.Equal(SlitherSuckerState.Attached, Field<SlitherSuckerState>(slither, "_state"));
            Assert.True(AI.ExistsRevealedTarget());
            // Aiming right and holding left for 0.15 s puts a FixedJoint2D on the target. 0.5 s
            // more and a release log the release sound, clear the revealed target and leave it
            // Grogui, which ends within a second.
            host.Run("mouse 1400 540\nhold left\nwait 0.15");
            Assert.NotNull(target.GetComponent<FixedJoint2D>());
            Assert.Contains(host.Run("wait 0.5\nrelease left"), l => l.StartsWith("audio: Slithersucker_Release"));
            Assert.Equal(SlitherSuckerState.Grogui, Field<SlitherSuckerState>(slither, "_state"));
            Assert.False(AI.ExistsRevealedTarget());
            host.Run("wait 1");
            Assert.NotEqual(SlitherSuckerState.Grogui, Field<SlitherSuckerState>(slither, "_state"));
        }

        [Fact]
        public void OrroChasesAlongItsRouteWhoseEndClearsTheOtherCreatures()
        {
            using var host = Start(3);
            OrroController orro = Part<OrroController>("AI/MainOrro");
            Transform head = Field<Transform[]>(orro, "_orroBody")[0];
            host.Run("wait 1");
            // A second after checkpoint 3 loads, the head rests at (94, -34).
            Assert.Equal(new Vector3(94f, -34f), head.position);
            Event(GameTriggers.OrroWall);
            // OrroWall wakes it and enables the chase-up collider; StartRoaming switches to
            // Roaming and disables it again.
            Assert.True(orro.GetComponent<Animator>().IsTriggerSet("WakeUp") && Field<Collider2D>(orro, "_chaseUpCollider").enabled);
            host.Run("send MainOrro StartRoaming");
            Assert.True(Field<OrroStageState>(orro, "_orroStageState") == OrroStageState.Roaming && !Field<Collider2D>(orro, "_chaseUpCollider").enabled);
            Event(GameTriggers.EnterOrroCave);
            host.Run("step 2");
            // Two frames after EnterOrroCave, the head is within 0.5 of (100, -18). Maximum
            // velocity is 9, and 5 with the player 4 west of the head.
            Assert.True(Vector3.Distance(head.position, new Vector3(100f, -18f)) < 0.5f);
            Assert.Equal(9f, Field<float>(orro, "_maximumVelocity"));
            Put(host, Player, head.position.x - 4f, head.position.y);
            Assert.Equal(5f, Field<float>(orro, "_maximumVelocity"));
            Put(host, Player, 96f, 6f);
            // With the player up at (96, 6), waits up to 30 s in half seconds for the chase to
            // end. The route's end leaves Orro on Stage4, checkpoint 4 reached and only two
            // creatures.
            for (int i = 0; i < 60 && Field<OrroStageState>(orro, "_orroStageState") == OrroStageState.Chasing; i++) host.Run("wait 0.5");
            Assert.Equal(WayPointIDs.Stage4, Field<WayPointIDs>(orro, "_wayPointID"));
            Assert.Equal(4, GameStats.CheckpointID);
            Assert.Equal(2, All<EnemyController>().Length);
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void OrroRoamsFollowsWhatItSensesAndSleepsInTheNursery()
        {
            using var host = Start(4);
            OrroController orro = Part<OrroController>("AI/MainOrro");
            Transform head = Field<Transform[]>(orro, "_orroBody")[0];
            Assert.Equal(new Vector3(60f, -26f), head.position);
            // The floor lies past the player, within the detection radius: the player is still seen.
            Put(host, Player, head.position.x, head.position.y - 7f, 2);
            Assert.Equal(OrroState.TowardsPlayer, Field<OrroState>(orro, "_roamingState"));
            Put(host, Player, 30f, -26f);
            // Four OrroFightWall events bring the maximum velocity to 9.
            for (int wall = 1; wall <= 4; wall++) Event(GameTriggers.OrroFightWall);
            Assert.Equal(9f, Field<float>(orro, "_maximumVelocity"));
            // Subtracting the head's local y sets the root so that the head lands at y -32, where
            // Orro counts as stuck.
            Put(host, orro, 60f, -32f - head.localPosition.y, 2);
            Assert.True(Field<bool>(orro, "_onStuckPosition"));

            // Each of the three audio messages logs one Orro_ line.
            var lines = host.Run("send MainOrro StartWakeUpAudio\nsend MainOrro StartOpenMouthAudio\nsend MainOrro StartChompAudio");
            Assert.Equal(3, lines.Count(l => l.StartsWith("audio: ") && l.Contains("Orro_")));
            // ReachedNursery puts Orro to sleep and hides its body; ExitNurseryWall then places
            // the eaten Orro's head at (-60, -26).
            Event(GameTriggers.ReachedNursery);
            Assert.Equal(OrroStageState.Sleeping, Field<OrroStageState>(orro, "_orroStageState"));
            Assert.False(Obj("MainOrro/Body").activeSelf);
            Event(GameTriggers.ExitNurseryWall);
            Assert.Equal(new Vector3(-60f, -26f), Part<Transform>("EatenOrro/Body/Head").position);
        }

        [Fact]
        public void CheckpointSixSetsBothOrrosAndTheEatenOneGoesPartByPart()
        {
            using var host = Start(6);
            Assert.False(Obj("MainOrro/Body").activeSelf);
            Transform head = Part<Transform>("EatenOrro/Body/Head");
            Assert.True(Vector3.Distance(head.position, new Vector3(-60f, -26f)) < 0.5f);
            // 180 frames with the player 1.2 above the head eat the whole EatenOrro, leaving five
            // chunk clones.
            Put(host, Player, head.position.x, head.position.y + 1.2f, 180);
            Assert.Null(Obj("EatenOrro"));
            Assert.Equal(5, Count("EatenOrroChunks(Clone)"));
        }

        [Fact]
        public void HashaAndBumpaWalkOnToTheWayPointAhead()
        {
            using var host = Start();
            EnemyController[] walkers = { Part<HashaController>("AI/Hasha"), Part<BumpaController>("AI/Bumpa") };
            // Each walker's way point and facing, from the frame before.
            var last = walkers.Select(w => (point: Field<AIWayPoint>(w, "_currentWayPoint"), facing: (Vector2)w.transform.right)).ToArray();
            int[] moves = new int[2];
            for (int i = 0; i < 600; i++)
            {
                host.Run("step");
                for (int w = 0; w < 2; w++)
                {
                    AIWayPoint now = Field<AIWayPoint>(walkers[w], "_currentWayPoint");
                    // On every change, the new point must be the old one's best neighbour for the
                    // facing the walker had the frame before; each walker must move on at least
                    // twice in 600 frames.
                    if (now != last[w].point) Assert.Equal(last[w].point.GetBestNeighbourInDirection(last[w].facing), now);
                    if (now != last[w].point) moves[w]++;
                    last[w] = (now, walkers[w].transform.right);
                }
            }
            Assert.All(moves, m => Assert.True(m >= 2));
            // The chase route's last point has no neighbour to give.
            Assert.Null(Part<AIWayPoint>("AI/WayPoints/OrroChase/WP5").GetBestNeighbourInDirection(Vector2.left));
        }

        [Fact]
        public void SpawnersSpawnOnceRespawnUpToTheirCapAndGoAtTheirStage()
        {
            using var host = Start(editor: true);
            // Two vobbles at start, and the slither spawned at 15 degrees (to three decimals).
            Assert.Equal(2, All<VobbleController>().Length);
            Assert.Equal(15f, Obj("SlitherTemplate(Clone)").transform.eulerAngles.z, 3);
            Assert.Empty(All<UbbleController>());
            // No Ubble exists before MorulaWall, and there are two after it fires twice.
            Event(GameTriggers.MorulaWall);
            Event(GameTriggers.MorulaWall);
            Assert.Equal(2, All<UbbleController>().Length);
            // Spawned notys are those not named Noty, which is the scene's own.
            NotyController[] Spawned() => All<NotyController>().Where(n => n.name != "Noty").ToArray();
            Assert.Equal(2, Spawned().Length);
            host.Run("wait 8");
            // After 8 s the notys and the ubbles are both up to three. Eating one lowers the noty
            // count, and 480 frames at the origin bring it back to three.
            Assert.True(Spawned().Length == 3 && All<UbbleController>().Length == 3);
            Put(host, Player, Spawned()[0].transform.position.x + 0.9f, Spawned()[0].transform.position.y, 40);
            Assert.True(Spawned().Length < 3);
            Put(host, Player, 0f, 0f, 480);
            Assert.Equal(3, Spawned().Length);

            // Three Space presses remove the noty spawner; only the Gump sucker, nursery and
            // slither spawners stay registered, sorted by name for the comparison.
            host.Run("key Space\nkey Space\nkey Space\nstep");
            Assert.Equal(new[] { "GumpSuckerSpawner", "NurserySpawner", "SlitherSpawner" },
                Field<IList>(AI, "_enemySpawners").Cast<Component>().Select(c => c.name).OrderBy(n => n));
            Assert.Null(Obj("AI/NotySpawner"));
        }
    }
}
