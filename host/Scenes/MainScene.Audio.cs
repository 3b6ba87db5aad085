// SCN_Main's sound (AudioController on Audio): the master, music and ambience mixers, the nine SFX
// mixer groups, the zone 1 music layers, Orro's chase and stealth tracks, the zone 5/6 source, the
// ambience holder, and the music and ambience zones (inactive until AudioController.Init).
using System;
using UnityEngine;
using UnityEngine.Audio;
using static Host.Scenes.SceneBuilder;

namespace Host.Scenes
{
    public static partial class MainScene
    {
        /// <summary>
        /// These are shared by the builders below. MakeMixers has to run before BuildAudio or
        /// UIGroup, because until it does SFXGroups is still null.
        /// </summary>
        internal static AudioMixer MasterMixer, MusicMixer, AmbienceMixer;
        /// <summary>SFX, SFX_Player, SFX_UI, SFX_Environment, SFX_Gump, SFX_Ubb, SFX_Slither, SFX_Vobble, SFX_Orro.</summary>
        internal static AudioMixerGroup[] SFXGroups;
        static AudioMixerGroup UIGroup => SFXGroups[2];

        /// <summary>The mixer assets, with the values their snapshots start at.</summary>
        static void MakeMixers()
        {
            MasterMixer = new AudioMixer { name = "MasterMixer" };
            // The master volumes start at 0, and every zone-2 music volume starts at -80, the same
            // level AudioController is given as _musicSilenced.
            foreach (string volume in new[] { "MusicVolume", "SFXVolume", "EnvironmentVolume" }) MasterMixer.SetFloat(volume, 0f);
            MusicMixer = new AudioMixer { name = "MusicMixer" };
            foreach (string volume in Variables.AudioVariables.ZONE2VOLUMENAMES) MusicMixer.SetFloat(volume, -80f);
            AmbienceMixer = new AudioMixer { name = "AmbienceMixer" };
            // The order of these names fixes the array indices used by UIGroup and by the nine
            // group fields passed to AudioController.
            SFXGroups = Array.ConvertAll(new[] { "SFX", "SFX_Player", "SFX_UI", "SFX_Environment", "SFX_Gump", "SFX_Ubb", "SFX_Slither", "SFX_Vobble", "SFX_Orro" },
                n => new AudioMixerGroup { name = n });
        }

        static AudioController BuildAudio()
        {
            GameObject audio = Make("Audio");
            Transform music = Make("Music", audio.transform).transform;
            // Each music track gets its own child under Music and its own mixer group named after
            // it, for example Music_Zone1Base. It loops and does not play on awake.
            AudioSource Track(string name, float seconds) => Source(Make(name, music), "MUS_" + name, seconds, new AudioMixerGroup { name = "Music_" + name }, true);
            // These four zone-1 layers become the controller's _musicSources.
            AudioSource[] zone1 = { Track("Zone1Base", 96f), Track("Zone1Layer02", 96f), Track("Zone1Layer03", 96f), Track("Zone1Vobble", 96f) };
            // The chase track is cut in sections; the last starts at 39 s.
            AudioSource chase = Track("OrroChase", 75f), stealth = Track("OrroStealth", 64f), zone5_6 = Track("Zone5Sibling", 90f);

            GameObject ambience = Make("Ambience", audio.transform);
            // All six ambience sources go on the one Ambience object. Unlike the music tracks,
            // they loop and also play on awake.
            foreach (string name in new[] { "HeartBeat", "Parasyte", "NurseryMoan", "NurserySob", "Bubbles", "Vents" })
                Source(ambience, "AMB_" + name, 60f, new AudioMixerGroup { name = "Amb_" + name }, true, true);

            Transform zones = Make("Zones", audio.transform).transform;
            // Each zone is a box on the audio-zone layer under Zones. It is deactivated before its
            // trigger component is added and returned.
            T Zone<T>(string name, float x, float y, float w, float h) where T : Component
            {
                GameObject go = Box(name, zones, x, y, w, h, AudioZoneLayer, "Untagged", true);
                go.SetActive(false);
                return Add<T>(go);
            }

            // Fields are given as name/value pairs. The two silenced levels of -80 match the
            // starting values in MakeMixers. This scene allows 10 SFX sounds at once, where the
            // main menu allows 5.
            return Add<AudioController>(audio, "_masterMixer", MasterMixer, "_musicPlaying", 0f, "_musicSilenced", -80f,
                "_speedUpVolume", 120f, "_speedDownVolume", 20f, "_speedAttackUpVolume", 320f, "_speedAttackDownVolume", 240f,
                "_musicMixer", MusicMixer, "_musicSources", zone1,
                "_stage02Triggers", Zone<MusicTrigger>("MusicStage02", 60, 0, 28, 24),
                "_stage03Triggers", Zone<MusicTrigger>("MusicStage03", 90, 0, 28, 24),
                "_orroChase", chase, "_orroStealth", stealth, "_zone5_6Source", zone5_6,
                "_reachFetusAudio", Clip("MUS_ReachFetus", 80f), "_reachInfantAudio", Clip("MUS_ReachInfant", 100f),
                "_ambienceMixer", AmbienceMixer,
                "_heartbeatTriggers", Zone<AmbienceTrigger>("AmbienceHeartBeat", 15, 0, 60, 24),
                "_parasyteTriggers", Zone<AmbienceTrigger>("AmbienceParasyte", 75, 0, 60, 24),
                "_nursuryTriggers", Zone<AmbienceTrigger>("AmbienceNursery", -30, -26, 90, 24),
                "_bubbleTriggers", Zone<AmbienceTrigger>("AmbienceBubbles", 75, -26, 60, 24),
                "_ventsTriggers", Zone<AmbienceTrigger>("AmbienceVents", 30, -26, 30, 24),
                "_ambiencePlaying", 0f, "_ambienceSourcesHolder", ambience, "_ambienceSilenced", -80f,
                "_ambienceSpeedUpVolume", 120f, "_ambienceSpeedDownVolume", 20f,
                "_SFXMixerGroup", SFXGroups[0], "_SFXPlayerMixerGroup", SFXGroups[1], "_SFXUIMixerGroup", SFXGroups[2],
                "_SFXEnvironmentMixerGroup", SFXGroups[3], "_SFXGumpMixerGroup", SFXGroups[4], "_SFXUbbMixerGroup", SFXGroups[5],
                "_SFXSlitherMixerGroup", SFXGroups[6], "_SFXVobbleMixerGroup", SFXGroups[7], "_SFXOrroMixerGroup", SFXGroups[8],
                "_maximumSFXSounds", 10);
        }

        /// <summary>A silent clip of that many seconds (8 kHz mono).</summary>
        internal static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 8000), 1, 8000, false);

        /// <summary>
        /// The clip is silent 8 kHz mono, so 96 s gives 768000 samples, with any fraction of a
        /// sample cut off. Only the ambience sources pass true for playOnAwake.
        /// </summary>
        internal static AudioSource Source(GameObject go, string clip, float seconds, AudioMixerGroup group, bool loop, bool playOnAwake = false)
            => Add<AudioSource>(go, "clip", Clip(clip, seconds), "outputAudioMixerGroup", group, "loop", loop, "playOnAwake", playOnAwake);
    }
}
