/*
 * Holds the game's shared constants and enums: static tables of per-stage tuning values for the
 * player, camera, enemies and audio, a fixed list of checkpoint descriptions, and the enums those
 * tables and the interfaces use as keys. GameStats holds the only assignable static fields here,
 * the checkpoint ID and the tutorial flag, shared by every caller. Apart from the CheckpointInfo
 * constructor, the only method is GetGizmoIcon, which maps a single Creatures value to an icon
 * file name.
 */
using System;
namespace Variables
{
    public static class GameStats
    {
        /// <summary>
        /// Starts at -1, which is not a valid index into checkpointInfos, until a checkpoint is
        /// set.
        /// </summary>
        static int _checkpointID = -1;
        public static int CheckpointID
        {
            get => _checkpointID;
            // Stores any value unchecked; nothing ties it to the length of checkpointInfos.
            set
            {
                _checkpointID = value;
            }
        }
        /// <summary>
        /// Public and writable, and shared by all code through the static class.
        /// </summary>
        public static bool showTutorial = true;
    }
    public class PlayerVariables
    {
        /// <summary>
        /// These are readonly statics rather than const, so they are read at run time; readonly
        /// fixes only the field, so code writing into the arrays in these classes changes them for
        /// every reader.
        /// </summary>
        public static readonly float NOMOVEMULTIPLIER = 1;
        public static readonly float MOVEMULTIPLIER = 1.5f;

        //NUTRIENT VALUES for EVOLVING
        public static readonly int[] STAGENUTRIENTS = { 0, 12, 40, 100, 2400, 2460 };

        public static readonly float FOVMULTIPLIERHEALTHY = 1;
        public static readonly float FOVMULTIPLIERDANGER = 0.4f;
        /// <summary>
        /// Both tables have six entries, matching the six StageState values before Length; STAGEFOV
        /// rises with each entry while the movement values do not.
        /// </summary>
        public static readonly float[] STAGEFOV = { 10, 11.5f, 13, 17.5f, 20.5f, 23.5f };
        public static readonly float[] STAGEINNERFETUSMOVEMENT = { 0.1f, 0.175f, 0.17f, 0.3f, 0.3f, 0.6f };
    }
    public class CameraVariables
    {
        /// <summary>
        /// Six sizes, one per StageState value before Length; each size times 64 gives the height
        /// at the same index in STAGEPIXELPERFECTRESOLUTION, e.g. 7 × 64 = 448 and 16 × 64 = 1024.
        /// </summary>
        public static readonly float[] STAGEORTHOGRAFICSIZE = { 7, 8, 9, 12, 14, 16 };
        /// <summary>
        /// Each width and height pair stays near a 16:9 ratio, e.g. 1024 / 576 ≈ 1.78, so the
        /// resolutions grow in step with the orthographic sizes above.
        /// </summary>
        public static readonly UnityEngine.Vector2[] STAGEPIXELPERFECTRESOLUTION = { new UnityEngine.Vector2(796, 448), new UnityEngine.Vector2(910, 512), new UnityEngine.Vector2(1024, 576), new UnityEngine.Vector2(1366, 768), new UnityEngine.Vector2(1594, 896), new UnityEngine.Vector2(1820, 1024) };
    }
    public class EnemyVariables
    {
        public static readonly float VOBBLEHEADXOFFSET = 0.25f;
        public static readonly float VOBBLEBODY2PERCENTAGE = 0.30f;
        /// <summary>
        /// Three entries, unlike the six-entry stage tables.
        /// </summary>
        public static readonly float[] VOBBLEOFFSETBODY = { 1, 1, 1.33f };
        public static readonly float SLITHERSUCKERTAILOFFSET = 0.42f;
        public static readonly float SLITHERSUCKERBODYOFFSET = 0.72f;
    }
    public class AudioVariables
    {
        /// <summary>
        /// These are plain strings the compiler cannot check against whatever they name, so a
        /// misspelling shows up only at run time.
        /// </summary>
        public static readonly string[] MUSICZONEVOLUMENAMES = { "volStage_1_2_3", "volStage_Orro" };
        public static readonly string[] ZONE1VOLUMENAMES = { "volMusicLayer02", "volMusicLayer03", "volVobbleLayer02", "volVobbleMaster" };
        /// <summary>
        /// Five ascending entries, not one per StageState value.
        /// </summary>
        public static readonly float[] CHASEMUSICSTARTTIME = { 0, 6.05f, 16.5f, 29.7f, 39.05f };

        public static readonly string[] ZONE2VOLUMENAMES = { "volOrroChase", "volOrroStealth" };

        public static readonly string[] AMBIENCEVOLUMENAMES = { "volAmbienceHeartBeat", "volAmbienceParasyte", "volAmbienceNursuryMoan", "volAmbienceNursurySob", "volAmbienceBubbles", "volAmbienceVents" };
    }
    public class GeneralVariables
    {

        public static readonly float MAXIMUMSPEEDDECELERATIONPERCENTAGE = 0.95f;
        /// <summary>
        /// Seven entries; Blastocyst appears three times, so a stage alone does not identify an
        /// entry, and those three differ only in their triggers and orroSpawn. Entries with no
        /// triggers get an empty array, not null.
        /// </summary>
        public static readonly CheckpointInfo[] checkpointInfos = {
            new CheckpointInfo(StageState.Zygote, new GameTriggers[]{}),
            new CheckpointInfo(StageState.FourCell, new GameTriggers[]{GameTriggers.FourCellWall}),
            new CheckpointInfo(StageState.Morula, new GameTriggers[]{GameTriggers.MorulaWall}),
            new CheckpointInfo(StageState.Blastocyst, new GameTriggers[]{}),
            new CheckpointInfo(StageState.Blastocyst, new GameTriggers[]{GameTriggers.ExitOrroCave}, OrroCheckpointSpawn.Stage04),
            new CheckpointInfo(StageState.Blastocyst, new GameTriggers[]{GameTriggers.NurseryWall}),
            new CheckpointInfo(StageState.Fetus, new GameTriggers[]{GameTriggers.ExitNurseryWall}, OrroCheckpointSpawn.Stage06)
        };

        /// <summary>
        /// Matches exact values only, so a combined flag such as Noty | Nooty, or Spike, which has
        /// no case, falls through to the default and returns the Noty icon.
        /// </summary>
        public static string GetGizmoIcon(Creatures type)
        {
            switch (type)
            {
                case Creatures.Noty:
                    return "Icon_Noty.png";
                case Creatures.Nooty:
                    return "Icon_Nooty.png";
                case Creatures.Ubb:
                    return "Icon_Ubb.png";
                case Creatures.Ubble:
                    return "Icon_Ubble.png";
                case Creatures.Slither:
                    return "Icon_Slither.png";
                case Creatures.Gump:
                    return "Icon_Gump.png";
                case Creatures.GumpS:
                    return "Icon_GumpS.png";
                case Creatures.Vobble:
                    return "Icon_Vobble.png";
                case Creatures.Orro:
                    return "Icon_Orro.png";
                case Creatures.Zygote:
                    return "Icon_Zygote.png";
                case Creatures.FourCell:
                    return "Icon_4Cell.png";
                case Creatures.Morula:
                    return "Icon_Morula.png";
                case Creatures.Blastocyst:
                    return "Icon_Blastocyst.png";
                case Creatures.Fetus:
                    return "Icon_Fetus.png";
                case Creatures.Infant:
                    return "Icon_Infant.png";
                default:
                    return "Icon_Noty.png";
            }
        }
    }
    /// <summary>
    /// A struct, so copying an entry copies state and orroSpawn but shares the same gameTriggers
    /// array.
    /// </summary>
    public struct CheckpointInfo
    {
        public StageState state;
        public GameTriggers[] gameTriggers;

        public OrroCheckpointSpawn orroSpawn;
        /// <summary>
        /// orroSpawn is optional and defaults to None, which is what every entry built without a
        /// third argument gets.
        /// </summary>
        public CheckpointInfo(StageState _state, GameTriggers[] _gameTriggers, OrroCheckpointSpawn _orroSpawn = OrroCheckpointSpawn.None)
        {
            state = _state;
            gameTriggers = _gameTriggers;
            orroSpawn = _orroSpawn;
        }

    }
    public enum OrroCheckpointSpawn
    {
        None, Stage04, Stage06
    }
    /// <summary>
    /// Length is 6, a count of the stages before it rather than a stage.
    /// </summary>
    public enum StageState
    {
        Zygote, FourCell, Morula, Blastocyst, Fetus, Infant, Length
    }
    /// <summary>
    /// Each member is a distinct single bit, so values can be combined with | and tested with
    /// &amp;; Spike is bit 15, the sixteenth and last bit used.
    /// </summary>
    [Flags]
    public enum Creatures
    {
        Noty = 0b0000_0000_0000_0001,
        Nooty = 0b0000_0000_0000_0010,
        Ubb = 0b0000_0000_0000_0100,
        Ubble = 0b0000_0000_0000_1000,
        Slither = 0b0000_0000_0001_0000,
        Gump = 0b0000_0000_0010_0000,
        GumpS = 0b0000_0000_0100_0000,
        Vobble = 0b0000_0000_1000_0000,
        Orro = 0b0000_0001_0000_0000,
        Zygote = 0b0000_0010_0000_0000,
        FourCell = 0b0000_0100_0000_0000,
        Morula = 0b0000_1000_0000_0000,
        Blastocyst = 0b0001_0000_0000_0000,
        Fetus = 0b0010_0000_0000_0000,
        Infant = 0b0100_0000_0000_0000,
        Spike = 0b1000_0000_0000_0000,
    }
    public enum CollisionAction
    {
        /// <summary>
        /// Length is 11, the number of actions listed before it.
        /// </summary>
        HitPlayer, FeedAny, DetectPlayer, UndetectPlayer, DetectEnemy, UndetectEnemy, GumpCollision, VobbleCollision, AttachAny, GotTouched, OrroStuck, Length
    }
    public enum SFXTypes { Misc, Vobble, Ubb, Gump, SlitherSucker, Orro, Environment, Wall, Prop, UI }
    public enum SFXActions { Swallow, Attack, StartAttack, EndAttack, Bounce, WakeUp, CollideRock, CollideFlesh, RegenRock, RegenFlesh, Move }
    public enum PlayerSFXTypes { Evolve4Cell, EvolveMorula, EvolveBlastocyst, EvolveFetus, EvolveInfant, DamageSmall, DamageMid, DamageBig, Dash, DashCancel, DashRecharge }
    public enum VobbleState { Basic, OnTrail, Player, Attacking }
    public enum VobbleAttackState { Prepare, Open, Attack, Munched }
    public enum WayPointIDs { None, Stage2, Stage3, Stage4, OrroChase }
    public enum OrroState { Roaming, TowardsPlayer, TowardsTrail }
    public enum OrroStageState { Sleeping, Roaming, Chasing }
    public enum SlitherSuckerState { Basic, Player, Attached, Grogui }
    /// <summary>
    /// Alive starts at 1, so Eaten is 2 and Dead is 3, and default(EnemyDeathState), 0, is none of
    /// the named values.
    /// </summary>
    public enum EnemyDeathState { Alive = 1, Eaten, Dead }
    public enum MusicTriggerState { Stage02, Stage03, Combat }
    public enum AmbienceTriggerState { HeartBeat, Parasyte, Nursury, Bubbles, Vents }
    /// <summary>
    /// None is 0, so it is the default for any unset GameTriggers field.
    /// </summary>
    public enum GameTriggers
    {
        None,
        FirstWall,
        FourCellWall,
        MorulaWall,
        OrroWall,
        EnterOrroCave,
        ExitOrroCave,
        OrroFightWall,
        NurseryWall,
        ExitNurseryWall,
        ReachedNursery
    }
}
