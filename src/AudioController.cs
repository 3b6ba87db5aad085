using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioController : MonoBehaviour
{
    #region REFERENCE VARIABLES

    #region AUDIOMANAGER VARIABLES

    [Header("Debug Data"), SerializeField] private AudioMixer _masterMixer;
    [SerializeField] private float _musicPlaying;

    #endregion

    #region MUSIC REFERENCE VARIABLES

    [Header("Music General Data"), SerializeField] private float _musicSilenced = -80;
    /// <summary>
    /// At 120 dB/s a layer fades in from -80 dB to 0 dB in about 0.67 s. At the fade-out speed of
    /// 20 dB/s the same distance takes 4 s.
    /// </summary>
    [SerializeField] private float _speedUpVolume = 120;
    [SerializeField] private float _speedDownVolume = 20;
    /// <summary>
    /// Combat uses faster fades, so the combat layer fades in from -80 dB in 0.25 s and fades out
    /// in about 0.33 s.
    /// </summary>
    [SerializeField] private float _speedAttackUpVolume = 320;
    [SerializeField] private float _speedAttackDownVolume = 240;

    /// <summary>
    /// Layer 0 follows stage 2 or 3, layers 1 and 2 both follow stage 3, and layer 3 follows
    /// combat. The mixer starts silent, so every array here must have as many entries as
    /// ZONE1VOLUMENAMES.
    /// </summary>
    private float[] _targetMusicVolume = new float[] { -80, -80, -80, -80 };
    private float[] _currentMusicVolume = new float[] { -80, -80, -80, -80 };
    /// <summary>
    /// Fade speeds are in dB per second. For example, 240 dB/s takes a layer from -80 dB to 0 dB in
    /// about a third of a second.
    /// </summary>
    private float[] _speedMusicVolume = new float[] { 240, 240, 240, 240 };

    [Header("Music First Zone Layers Data"), SerializeField] private AudioMixer _musicMixer;
    [SerializeField] private AudioSource[] _musicSources;
    [SerializeField] private MusicTrigger _stage02Triggers, _stage03Triggers;

    private bool _inCombat;
    private bool _updatingZone1Music;

    [Header("Music Second Zone Data"), SerializeField] private AudioSource _orroChase;
    [SerializeField] private AudioSource _orroStealth;

    private int _brokenWalls;
    private bool _updatingZone2Music;
    private bool _inChase;

    [Header("Music Second Zone Data"), SerializeField] private AudioSource _zone5_6Source;
    [SerializeField] private AudioClip _reachFetusAudio;
    [SerializeField] private AudioClip _reachInfantAudio;

    #endregion

    #region AMBIENCE REFERENCE VARIABLES

    [Header("Ambience Data"), SerializeField] private AudioMixer _ambienceMixer;
    [SerializeField] private AmbienceTrigger _heartbeatTriggers;
    [SerializeField] private AmbienceTrigger _parasyteTriggers;
    /// <summary>
    /// Ambience layer fades only start when the set collider reports a change, so a layer whose
    /// trigger never fires keeps the -80 dB it was given in Init.
    /// </summary>
    [SerializeField] private AmbienceTrigger _nursuryTriggers;
    [SerializeField] private AmbienceTrigger _bubbleTriggers;
    [SerializeField] private AmbienceTrigger _ventsTriggers;
    [SerializeField] private float _ambiencePlaying;
    [SerializeField] private GameObject _ambienceSourcesHolder;

    [SerializeField] private float _ambienceSilenced = -80;
    [SerializeField] private float _ambienceSpeedUpVolume = 120;
    [SerializeField] private float _ambienceSpeedDownVolume = 20;

    /// <summary>
    /// Ambience slots are 0 for heartbeat or nursery, 1 for parasyte, 2 for nursery before
    /// Blastocyst, 3 for nursery after Blastocyst, 4 for bubbles and 5 for vents. All three arrays
    /// must match AMBIENCEVOLUMENAMES in length.
    /// </summary>
    private float[] _targetAmbVolume = new float[] { -80, -80, -80, -80, -80, -80 };
    private float[] _currentAmbVolume = new float[] { -80, -80, -80, -80, -80, -80 };
    private float[] _speedAmbVolume = new float[] { 240, 240, 240, 240, 240, 240 };

    private bool _pastBlastocyst;
    private bool _updatingAmbience;

    #endregion

    #region SFX REFERENCE VARIABLES

    [Header("SFX Data"), SerializeField] private AudioMixerGroup _SFXMixerGroup;
    [SerializeField] private AudioMixerGroup _SFXPlayerMixerGroup;
    [SerializeField] private AudioMixerGroup _SFXUIMixerGroup;
    [SerializeField] private AudioMixerGroup _SFXEnvironmentMixerGroup;
    [SerializeField] private AudioMixerGroup _SFXGumpMixerGroup;
    [SerializeField] private AudioMixerGroup _SFXUbbMixerGroup;
    [SerializeField] private AudioMixerGroup _SFXSlitherMixerGroup;
    [SerializeField] private AudioMixerGroup _SFXVobbleMixerGroup;
    [SerializeField] private AudioMixerGroup _SFXOrroMixerGroup;

    private List<AudioSource> _playingSFXSounds;
    private List<AudioSource> _idleSFXSounds;

    private AudioSource _playerEvolveSource, _playerDashSource, _playerDamageSource;

    #endregion

    /// <summary>
    /// Only this many pooled sources exist, and when every one is busy the oldest playing sound is
    /// cut to make room. At zero the pool is empty and PlaySFX has nothing to take.
    /// </summary>
    [Header("Audio Data"), SerializeField] private int _maximumSFXSounds = 10;

    private GameManager _gameManager;
    
    #endregion
    
    #region DEBUG-VARIABLES

    private bool _debugMusicMuted;
    private bool _debugSFXMuted;
    private bool _debugEnvironmentMuted;

    #endregion
    
    
    ///<summary>
    ///<para>Initialice the AudioController and all the vars in it</para>
    /// </summary>
    /// <param name="gameManager">GameManager reference</param>
    public void Init(GameManager gameManager)
    {
        #region AUDIOMANAGER INITIALIZATION

        _gameManager = gameManager;

        #endregion

        #region MUSIC INITIALIZATION

        // Both zone busses are opened to the playing level here. The individual layer faders below
        // stay silent until their triggers fire.
        _musicMixer.SetFloat(Variables.AudioVariables.MUSICZONEVOLUMENAMES[0], _musicPlaying);
        _musicMixer.SetFloat(Variables.AudioVariables.MUSICZONEVOLUMENAMES[1], _musicPlaying);
        // All first-zone layers start together so they stay in sync, and they are faded in and out
        // through the mixer rather than started late.
        for (int i = 0; i < _musicSources.Length; i++)
        {
            _musicSources[i].Play();
        }

        // Each trigger object is activated before Init so it can report back through
        // UpdateMusicState with its own state.
        _stage02Triggers.gameObject.SetActive(true);
        _stage02Triggers.Init(this, Variables.MusicTriggerState.Stage02);
        _stage03Triggers.gameObject.SetActive(true);
        _stage03Triggers.Init(this, Variables.MusicTriggerState.Stage03);

        for (int i = 0; i < Variables.AudioVariables.ZONE1VOLUMENAMES.Length; i++)
        {
            _musicMixer.SetFloat(Variables.AudioVariables.ZONE1VOLUMENAMES[i], _currentMusicVolume[i]);
        }
        #endregion

        #region AMBSOUNDS INITIALIZATION

        _heartbeatTriggers.gameObject.SetActive(true);
        _heartbeatTriggers.Init(this, Variables.AmbienceTriggerState.HeartBeat);
        _parasyteTriggers.gameObject.SetActive(true);
        _parasyteTriggers.Init(this, Variables.AmbienceTriggerState.Parasyte);
        _nursuryTriggers.gameObject.SetActive(true);
        _nursuryTriggers.Init(this, Variables.AmbienceTriggerState.Nursury);
        _bubbleTriggers.gameObject.SetActive(true);      
        _bubbleTriggers.Init(this, Variables.AmbienceTriggerState.Bubbles);
        _ventsTriggers.gameObject.SetActive(true);
        _ventsTriggers.Init(this, Variables.AmbienceTriggerState.Vents);

        for (int i = 0; i < Variables.AudioVariables.AMBIENCEVOLUMENAMES.Length; i++)
        {
            _ambienceMixer.SetFloat(Variables.AudioVariables.AMBIENCEVOLUMENAMES[i], _currentAmbVolume[i]);
        }

        #endregion

        #region SFX INITIALIZATION

        InitPlayerSounds();
        InitSFXSounds();

        #endregion
    }

    /// <summary>
    /// Initializes all the AudioClipes given to the player inner clips
    /// </summary>
    private void InitPlayerSounds()
    {
        GameObject player = _gameManager.GetPlayerObject();
        _playerEvolveSource = player.AddComponent<AudioSource>();
        _playerEvolveSource.playOnAwake = false;
        // With a spatial blend of 0.75 these sources are mostly 3D but keep some 2D level, so
        // player sounds stay audible when the camera is away from the player.
        _playerEvolveSource.spatialBlend = 0.75f;
        _playerEvolveSource.outputAudioMixerGroup = _SFXPlayerMixerGroup;
        _playerDashSource = player.AddComponent<AudioSource>();
        _playerDashSource.playOnAwake = false;
        _playerDashSource.spatialBlend = 0.75f;
        _playerDashSource.outputAudioMixerGroup = _SFXPlayerMixerGroup;
        _playerDashSource.volume = 0.5f;
        _playerDamageSource = player.AddComponent<AudioSource>();
        _playerDamageSource.playOnAwake = false;
        _playerDamageSource.spatialBlend = 0.75f;
        _playerDamageSource.outputAudioMixerGroup = _SFXPlayerMixerGroup;
    }

    /// <summary>
    /// Initializes the AudioSources from the _maximumSFXSounds variable and stores them in the _idleSFXSounds in this AudioController   
    /// </summary>
    private void InitSFXSounds()
    {
        _playingSFXSounds = new List<AudioSource>();
        _idleSFXSounds = new List<AudioSource>();
        for (int i = 0; i < _maximumSFXSounds; i++)
        {
            GameObject audioObj = new GameObject();
            // Parenting the pooled objects under this controller ties their lifetime to it.
            // PlaySFX moves them to the sound's location afterwards.
            audioObj.transform.SetParent(transform);
            audioObj.name = "Sound" + i;
            AudioSource source = audioObj.AddComponent<AudioSource>();
            source.playOnAwake = false;
            // With linear rolloff and a max distance of 30, a 3D sound fades to nothing 30 units
            // from the listener.
            source.maxDistance = 30;
            source.rolloffMode = AudioRolloffMode.Linear;
            _idleSFXSounds.Add(source);
        }
    }
    
    /// <summary>
    /// Used to change the Music and the Audio volumnes during debugging ( Z for Music / X for SFX / C for Environment)
    /// </summary>
    public void DebugTick()
    {
        // The else-if chain handles only one toggle per frame, with Z taking priority over X and X
        // over C.
        if (Input.GetKeyDown(KeyCode.Z))
        {
            _debugMusicMuted = !_debugMusicMuted;
            _masterMixer.SetFloat("MusicVolume", _debugMusicMuted ? -80 : 0);
        }
        else if (Input.GetKeyDown(KeyCode.X))
        {
            _debugSFXMuted = !_debugSFXMuted;
            _masterMixer.SetFloat("SFXVolume", _debugSFXMuted ? -80 : 10);
        }
        else if (Input.GetKeyDown(KeyCode.C))
        {
            _debugEnvironmentMuted = !_debugEnvironmentMuted;
            _masterMixer.SetFloat("EnvironmentVolume", _debugEnvironmentMuted ? -80 : -10);
        }
    }

    /// <summary>
    /// Triggers when the player enters any gate and evolves; also begins the music and ambience changes is applied.
    /// </summary>
    /// <param name="stageIndex">The stage number that the player has entered</param>
    /// <param name="evolvePlayer">Whether the player evolution sound is played</param>
    public void StartStageChange(int stageIndex, bool evolvePlayer)
    {
        #region PLAYER EVOLUTION AUDIO CHANGE

        if (evolvePlayer)
        {
            // Evolve4Cell is the fallback, so a stageIndex outside 1 to 5 still plays that sound.
            Variables.PlayerSFXTypes clip = Variables.PlayerSFXTypes.Evolve4Cell;
            switch (stageIndex)
            {
                case 1: clip = Variables.PlayerSFXTypes.Evolve4Cell; break;
                case 2: clip = Variables.PlayerSFXTypes.EvolveMorula; break;
                case 3: clip = Variables.PlayerSFXTypes.EvolveBlastocyst; break;
                case 4: clip = Variables.PlayerSFXTypes.EvolveFetus; break;
                case 5: clip = Variables.PlayerSFXTypes.EvolveInfant; break;
            }
            PlayPlayerSFX(clip);
        }

        // The zone music layer is switched even when evolvePlayer is false, so stage 4 and stage 5
        // always swap the clip.
        switch (stageIndex)
        {
            case 4: ReachedFetusState(); break;
            case 5: ReachedInfantState(); break;
        }
        #endregion

        #region CHANGE AMBIENCE SOUNDS

        // The switch to post-Blastocyst ambience happens only once. After that, later stage
        // changes do not touch ambience again.
        if (_pastBlastocyst) return;
        if (_gameManager.stageState > Variables.StageState.Blastocyst)
        {
            _pastBlastocyst = true;
            // Passing Nursury makes the nursery slots re-evaluate, moving the sound from slot 2 to
            // slot 3 now that _pastBlastocyst is set.
            UpdateAmbienceState(Variables.AmbienceTriggerState.Nursury);
        }
        #endregion
    }

    /// <summary>
    /// Silences the first zone music layers
    /// </summary>
    private IEnumerator SilenceFirstZoneMusic()
    {
        bool musicSilenced = false;
        float currentMusicVolume;
        // The fade starts from whatever level the mixer currently holds, so a bus that is already
        // silent finishes in a single frame.
        _musicMixer.GetFloat(Variables.AudioVariables.MUSICZONEVOLUMENAMES[0], out currentMusicVolume);
        while (!musicSilenced)
        {
            currentMusicVolume = Mathf.MoveTowards(currentMusicVolume, _musicSilenced, _speedUpVolume * Time.deltaTime);
            _musicMixer.SetFloat(Variables.AudioVariables.MUSICZONEVOLUMENAMES[0], currentMusicVolume);
            // An exact comparison works here because MoveTowards returns the target itself once it
            // is within one step.
            musicSilenced = currentMusicVolume == _musicSilenced;
            yield return null;
        }
        // The sources are stopped only after the fade ends, which avoids a sudden cut.
        for (int i = 0; i < _musicSources.Length; i++)
        {
            _musicSources[i].Stop();
        }
    }

    /// <summary>
    /// Silences the second zone musics layers
    /// </summary>
    private IEnumerator SilenceSecondZoneMusic()
    {
        bool musicSilenced = false;
        float currentMusicVolume;
        _musicMixer.GetFloat(Variables.AudioVariables.MUSICZONEVOLUMENAMES[1], out currentMusicVolume);
        while (!musicSilenced)
        {
            currentMusicVolume = Mathf.MoveTowards(currentMusicVolume, _musicSilenced, _speedUpVolume * Time.deltaTime);
            _musicMixer.SetFloat(Variables.AudioVariables.MUSICZONEVOLUMENAMES[1], currentMusicVolume);
            musicSilenced = currentMusicVolume == _musicSilenced;
            yield return null;
        }
        _orroChase.Stop();
        _orroStealth.Stop();
    }

    /// <summary>
    /// Changes the fourth track volumnes whether the player is in combat or not
    /// </summary>
    /// <param name="vobbleInCombat">Number of Vobbles in combat with the player</param>
    public void UpdateVobbleInCombat(int vobbleInCombat)
    {
        // Only the edges between zero and some fighting Vobbles are acted on. A change in count
        // while combat continues does not restart the fade.
        if(vobbleInCombat == 0 && _inCombat)
        {
            _inCombat = false;
            UpdateMusicState(Variables.MusicTriggerState.Combat);
        }
        else if(vobbleInCombat > 0 && !_inCombat)
        {
            _inCombat = true;
            UpdateMusicState(Variables.MusicTriggerState.Combat);
        }
    }

    /// <summary>
    /// Updates the output volumnes of the first zone layers when entering or exiting via vobble gates
    /// </summary>
    /// <param name="musicTrigger">Music trigger to be asigned to.</param>
    public void UpdateMusicState(Variables.MusicTriggerState musicTrigger)
    {
        switch (musicTrigger)
        {
            case Variables.MusicTriggerState.Stage02:
                // Layer 0 stays on while either stage trigger is active, so moving between stage 2
                // and stage 3 does not dip it.
                _targetMusicVolume[0] = _stage02Triggers.IsTriggered || _stage03Triggers.IsTriggered ? _musicPlaying : _musicSilenced;
                _speedMusicVolume[0] = _stage02Triggers.IsTriggered || _stage03Triggers.IsTriggered ? _speedUpVolume : _speedDownVolume;
                break;
            case Variables.MusicTriggerState.Stage03:
                _targetMusicVolume[0] = _stage02Triggers.IsTriggered || _stage03Triggers.IsTriggered ? _musicPlaying : _musicSilenced;
                _speedMusicVolume[0] = _stage02Triggers.IsTriggered || _stage03Triggers.IsTriggered ? _speedUpVolume : _speedDownVolume;
                _targetMusicVolume[1] = _stage03Triggers.IsTriggered ? _musicPlaying : _musicSilenced;
                _speedMusicVolume[1] = _stage03Triggers.IsTriggered ? _speedUpVolume : _speedDownVolume;
                // Layer 2 copies layer 1's target and speed, so the two always fade as a pair.
                _targetMusicVolume[2] = _targetMusicVolume[1];
                _speedMusicVolume[2] = _speedMusicVolume[1];
                break;
            case Variables.MusicTriggerState.Combat:
                _targetMusicVolume[3] = _inCombat ? _musicPlaying : _musicSilenced;
                _speedMusicVolume[3] = _inCombat ? _speedAttackUpVolume : _speedAttackDownVolume;
                break;
        }

        // Only one mixer coroutine runs at a time. A running one picks up the new targets on its
        // next frame because it reads the arrays every frame.
        if (!_updatingZone1Music)
        {
            StartCoroutine(UpdateMusicMixer());
        }
    }

    /// <summary>
    /// Smoothly updates the volume of the current track in the mixer that corresponds to it.
    /// </summary>
    private IEnumerator UpdateMusicMixer()
    {
        _updatingZone1Music = true;
        bool updateDone = false;
        while (!updateDone)
        {
            updateDone = true;
            // The frame time is read once, so every layer moves by the same time step within a
            // frame.
            float updateTime = Time.deltaTime;
            for (int i = 0; i < _targetMusicVolume.Length; i++)
            {
                _currentMusicVolume[i] = Mathf.MoveTowards(_currentMusicVolume[i], _targetMusicVolume[i], _speedMusicVolume[i] * updateTime);
                // The loop keeps running until every layer has reached its target, so one slow
                // fade keeps the others being written each frame as well.
                updateDone = updateDone && _currentMusicVolume[i] == _targetMusicVolume[i];
                _musicMixer.SetFloat(Variables.AudioVariables.ZONE1VOLUMENAMES[i], _currentMusicVolume[i]);
            }
            // Ends in the frame the targets are reached, so a trigger arriving after that starts a new fade.
            if (!updateDone) yield return null;
        }    
        _updatingZone1Music = false;
    }

    /// <summary>
    /// Updates the orro stealth track and the orro chase track whether the orro is chasing the player or the player is hidden form Orro
    /// </summary>
    /// <param name="isChasing">Orro chasing or not</param>
    public void UpdateOrroChaseAudio(bool isChasing)
    {
        // Repeated calls with an unchanged state are ignored, so the chase track is not restarted.
        if (_inChase == isChasing) return;
        _inChase = isChasing;
        if (_inChase)
        {
            // If a crossfade is still running, the chase is not restarted. The running coroutine
            // reads _inChase every frame and reverses direction on its own.
            if (!_updatingZone2Music)
            {
                // The chase bus is opened before playback so the crossfade is heard. The chase and
                // stealth layer faders then crossfade against each other.
                _musicMixer.SetFloat(Variables.AudioVariables.ZONE2VOLUMENAMES[0], _musicPlaying);
                // The chase track resumes at the offset for the number of walls broken so far.
                // _brokenWalls must stay within the bounds of CHASEMUSICSTARTTIME.
                _orroChase.time = Variables.AudioVariables.CHASEMUSICSTARTTIME[_brokenWalls];
                _orroChase.Play();
                StartCoroutine(UpdateOrroChaseMusic());
            }
        }
        else
        {
            if (!_updatingZone2Music)
            {
                StartCoroutine(UpdateOrroChaseMusic());
            }
        }
    }

    /// <summary>
    /// Updats the volumnes of orro chasing tracks
    /// </summary>
    private IEnumerator UpdateOrroChaseMusic()
    {
        _updatingZone2Music = true;
        bool updateFinished = false;
        float currentChaseVolume, currentStealthVolume;
        _musicMixer.GetFloat(Variables.AudioVariables.ZONE2VOLUMENAMES[0], out currentChaseVolume);
        _musicMixer.GetFloat(Variables.AudioVariables.ZONE2VOLUMENAMES[1], out currentStealthVolume);
        while (!updateFinished)
        {
            float targetChase, speedChase, targetStealth, speedStealth;
            if (_inChase)
            {
                targetChase = _musicPlaying;
                speedChase = _speedUpVolume;
                targetStealth = _musicSilenced;
                speedStealth = _speedDownVolume;
            }
            else
            {
                targetChase = _musicSilenced;
                speedChase = _speedDownVolume;
                targetStealth = _musicPlaying;
                speedStealth = _speedUpVolume;
            }
            currentChaseVolume = Mathf.MoveTowards(currentChaseVolume, targetChase, speedChase * Time.deltaTime);
            currentStealthVolume = Mathf.MoveTowards(currentStealthVolume, targetStealth, speedStealth * Time.deltaTime);
            _musicMixer.SetFloat(Variables.AudioVariables.ZONE2VOLUMENAMES[0], currentChaseVolume);
            _musicMixer.SetFloat(Variables.AudioVariables.ZONE2VOLUMENAMES[1], currentStealthVolume);
            updateFinished = currentChaseVolume == targetChase && currentStealthVolume == targetStealth;
            if (!updateFinished) yield return null;
        }

        // The chase track is stopped only if the final state is not chasing, since the chase may
        // have been re-entered during the fade.
        if (!_inChase)
        {
            _orroChase.Stop();
        }

        _updatingZone2Music = false;
    }

    /// <summary>
    /// Starts the second sound layer in the third zone whether the player eats the first sibling
    /// </summary>
    public void FirstSiblingEaten()
    {
        _zone5_6Source.Play();
    }

    /// <summary>
    /// Updates the third zone music layer whether the player reaches the Fetus state
    /// </summary>
    private void ReachedFetusState()
    {
        _zone5_6Source.Stop();
        // Stop comes before the clip change, and the new clip then plays from its start.
        _zone5_6Source.clip = _reachFetusAudio;
        _zone5_6Source.Play();
    }

    /// <summary>
    /// Updates the third zone music layer whether the player reaches the Infant state
    /// </summary>
    private void ReachedInfantState()
    {
        _zone5_6Source.Stop();
        _zone5_6Source.clip = _reachInfantAudio;
        _zone5_6Source.Play();
    }
    
    /// <summary>
    /// Updates the third zone music layer whether the player eats the last mermory orb.
    /// </summary>
    public void OrbEaten()
    {
        _zone5_6Source.Stop();
        // Only AudioSources attached directly to the holder object are stopped. Sources on its
        // children are left alone.
        foreach(AudioSource source in _ambienceSourcesHolder.GetComponents<AudioSource>())
        {
            source.Stop();
        }
    }
    
    /// <summary>
    /// Updates the ambience track in the mixer
    /// </summary>
    /// <param name="ambienceTrigger">Ambience trigger to be asigned to.</param>
    public void UpdateAmbienceState(Variables.AmbienceTriggerState ambienceTrigger)
    {
        switch (ambienceTrigger)
        {
            case Variables.AmbienceTriggerState.HeartBeat:
                // Slot 0 is shared by the heartbeat and nursery triggers, so it stays audible
                // while either one is active.
                _targetAmbVolume[0] = _heartbeatTriggers.IsTriggered || _nursuryTriggers.IsTriggered ? _ambiencePlaying : _ambienceSilenced;
                _speedAmbVolume[0] = _heartbeatTriggers.IsTriggered || _nursuryTriggers.IsTriggered ? _ambienceSpeedUpVolume : _ambienceSpeedDownVolume;
                break;
            case Variables.AmbienceTriggerState.Parasyte:
                _targetAmbVolume[1] = _parasyteTriggers.IsTriggered ? _ambiencePlaying : _ambienceSilenced;
                _speedAmbVolume[1] = _parasyteTriggers.IsTriggered ? _ambienceSpeedUpVolume : _ambienceSpeedDownVolume;
                break;
            case Variables.AmbienceTriggerState.Nursury:
                _targetAmbVolume[0] = _heartbeatTriggers.IsTriggered || _nursuryTriggers.IsTriggered ? _ambiencePlaying : _ambienceSilenced;
                _speedAmbVolume[0] = _heartbeatTriggers.IsTriggered || _nursuryTriggers.IsTriggered ? _ambienceSpeedUpVolume : _ambienceSpeedDownVolume;
                // Slots 2 and 3 never play together, because _pastBlastocyst chooses exactly one
                // of them while the nursery trigger is active.
                _targetAmbVolume[2] = !_pastBlastocyst && _nursuryTriggers.IsTriggered ? _ambiencePlaying : _ambienceSilenced;
                _speedAmbVolume[2] = !_pastBlastocyst && _nursuryTriggers.IsTriggered ? _ambienceSpeedUpVolume : _ambienceSpeedDownVolume;
                _targetAmbVolume[3] = _pastBlastocyst && _nursuryTriggers.IsTriggered ? _ambiencePlaying : _ambienceSilenced;
                _speedAmbVolume[3] = _pastBlastocyst && _nursuryTriggers.IsTriggered ? _ambienceSpeedUpVolume : _ambienceSpeedDownVolume;
                break;
            case Variables.AmbienceTriggerState.Bubbles:
                _targetAmbVolume[4] = _bubbleTriggers.IsTriggered ? _ambiencePlaying : _ambienceSilenced;
                _speedAmbVolume[4] = _bubbleTriggers.IsTriggered ? _ambienceSpeedUpVolume : _ambienceSpeedDownVolume;
                break;
            case Variables.AmbienceTriggerState.Vents:
                _targetAmbVolume[5] = _ventsTriggers.IsTriggered ? _ambiencePlaying : _ambienceSilenced;
                _speedAmbVolume[5] = _ventsTriggers.IsTriggered ? _ambienceSpeedUpVolume : _ambienceSpeedDownVolume;
                break;
        }

        if (!_updatingAmbience)
        {
            StartCoroutine(UpdateAmbienceMixer());
        }
    }

    /// <summary>
    /// Smoothly updates the volume of the current track in the mixer that corresponds to it.
    /// </summary>
    private IEnumerator UpdateAmbienceMixer()
    {
        _updatingAmbience = true;
        bool updateFinished = false;
        while (!updateFinished)
        {
            updateFinished = true;
            float updateTime = Time.deltaTime;
            for (int i = 0; i < _targetAmbVolume.Length; i++)
            {
                _currentAmbVolume[i] = Mathf.MoveTowards(_currentAmbVolume[i], _targetAmbVolume[i], _speedAmbVolume[i] * updateTime);
                updateFinished = updateFinished && _currentAmbVolume[i] == _targetAmbVolume[i];
                _ambienceMixer.SetFloat(Variables.AudioVariables.AMBIENCEVOLUMENAMES[i], _currentAmbVolume[i]);
            }
            if (!updateFinished) yield return null;
        }
        _updatingAmbience = false;
    }
    
    /// <summary>
    /// Plays the given player sound
    /// </summary>
    /// <param name="type">Sound to play</param>
    public void PlayPlayerSFX(Variables.PlayerSFXTypes type)
    {
        PlayPlayerSFXClip(type);
    }

    /// <summary>
    /// Plays the player audioclipe corresponding to the type on the corresponding audiosources.
    /// </summary>
    /// <param name="type">Action of the player effect</param>
    private void PlayPlayerSFXClip(Variables.PlayerSFXTypes type)
    {
        AudioClip clip = null;
        switch (type)
        {
            case Variables.PlayerSFXTypes.Dash:
                // Random.Range with ints leaves out the upper bound, so this picks files 01 to 04.
                clip = Resources.Load<AudioClip>("PlayerSFX/Dash/SFX_PLR_Dash_0" + (UnityEngine.Random.Range(0, 4) + 1));
                PlayPlayerClip(_playerDashSource, clip);
                break;
            case Variables.PlayerSFXTypes.DashCancel:
                clip = Resources.Load<AudioClip>("PlayerSFX/Dash/SFX_PLR_Dash_Unavailable");
                PlayPlayerClip(_playerDashSource, clip);
                break;
            case Variables.PlayerSFXTypes.DashRecharge:
                clip = Resources.Load<AudioClip>("PlayerSFX/Dash/SFX_PLR_Dash_Recharge");
                PlayPlayerClip(_playerDashSource, clip);
                break;
            case Variables.PlayerSFXTypes.DamageSmall:
                clip = Resources.Load<AudioClip>("PlayerSFX/Hurt/Player_Hurt_Egg_0" + (UnityEngine.Random.Range(0, 5) + 1));
                PlayPlayerClip(_playerDamageSource, clip);
                break;
            case Variables.PlayerSFXTypes.DamageMid:
                clip = Resources.Load<AudioClip>("PlayerSFX/Hurt/Player_Hurt_Blastocyst_0" + (UnityEngine.Random.Range(0, 5) + 1));
                PlayPlayerClip(_playerDamageSource, clip);
                break;
            case Variables.PlayerSFXTypes.DamageBig:
                // The big-damage sound uses the same Blastocyst hurt set as the mid-damage sound.
                clip = Resources.Load<AudioClip>("PlayerSFX/Hurt/Player_Hurt_Blastocyst_0" + (UnityEngine.Random.Range(0, 5) + 1));
                PlayPlayerClip(_playerDamageSource, clip);
                break;
            case Variables.PlayerSFXTypes.Evolve4Cell:
                clip = Resources.Load<AudioClip>("PlayerSFX/Evolve/SFX_Player_Evolve_01");
                PlayPlayerClip(_playerEvolveSource, clip);
                break;
            case Variables.PlayerSFXTypes.EvolveMorula:
                clip = Resources.Load<AudioClip>("PlayerSFX/Evolve/SFX_Player_Evolve_02");
                PlayPlayerClip(_playerEvolveSource, clip);
                break;
            case Variables.PlayerSFXTypes.EvolveBlastocyst:
                clip = Resources.Load<AudioClip>("PlayerSFX/Evolve/SFX_Player_Evolve_03");
                PlayPlayerClip(_playerEvolveSource, clip);
                break;
            case Variables.PlayerSFXTypes.EvolveFetus:
                clip = Resources.Load<AudioClip>("PlayerSFX/Evolve/SFX_Player_Evolve_04");
                PlayPlayerClip(_playerEvolveSource, clip);
                break;
            case Variables.PlayerSFXTypes.EvolveInfant:
                clip = Resources.Load<AudioClip>("PlayerSFX/Evolve/SFX_Player_Evolve_05");
                PlayPlayerClip(_playerEvolveSource, clip);
                break;
        }
    }

    /// <summary>
    /// Plays the given audiosource with the give audioclip
    /// </summary>
    /// <param name="source">AudioSource to play the clip on</param>
    /// <param name="clip">AudioClip to play</param>
    private void PlayPlayerClip(AudioSource source, AudioClip clip)
    {
        // A clip that fails to load leaves whatever is already playing on the source untouched.
        if (clip == null) return;
        // Each player source plays one sound at a time, so a new dash or hurt sound cuts off the
        // previous one on that source.
        source.Stop();
        source.clip = clip;
        source.Play();
    }

    /// <summary>
    /// Starts a 3D sound from the given location
    /// </summary>
    /// <param name="type">Type of the sound to play </param>
    /// <param name="action">Action of the sound to play </param>
    /// <param name="location">Location where to start the sound</param>
    public void PlaySFXAtLocation(Variables.SFXTypes type, Variables.SFXActions action, Vector3 location)
    {
        // A source is freed before the clip is looked up. If the lookup then returns null, the
        // oldest sound has already been cut even though nothing new plays.
        if (_idleSFXSounds.Count <= 0) StopOldestSFXSound();
        AudioMixerGroup mixer;
        AudioClip clip = GetSFXClip(type, action, out mixer);
        if (clip == null) return;
        // A spatial blend of 1 makes this a fully 3D sound at the given location.
        PlaySFX(clip, 1, location, mixer);
    }

    /// <summary>
    /// Starts a 2D sound from the given location
    /// </summary>
    /// <param name="type">Type of the sound to play </param>
    /// <param name="action">Action of the sound to play </param>
    public void PlaySFX2D(Variables.SFXTypes type, Variables.SFXActions action)
    {
        if (_idleSFXSounds.Count <= 0) StopOldestSFXSound();
        AudioMixerGroup mixer;
        AudioClip clip = GetSFXClip(type, action, out mixer);
        if (clip == null) return;
        // A spatial blend of 0 makes this a 2D sound, so the zero position has no effect on what
        // is heard.
        PlaySFX(clip, 0, Vector3.zero, mixer);
    }
    
    /// <summary>
    /// Returns the sound according to the type of Entity and the action they are doing
    /// </summary>
    /// <param name="type">Type of the sound to play </param>
    /// <param name="action">Action of the sound to play </param>
    /// <param name="mixer">Return the Audio Mixer group to play the sound in.</param>
    /// <returns></returns>
    private AudioClip GetSFXClip(Variables.SFXTypes type, Variables.SFXActions action, out AudioMixerGroup mixer)
    {
        switch (type)
        {
            case Variables.SFXTypes.Misc:
                mixer = _SFXPlayerMixerGroup;
                return GetMiscClip(action);
            case Variables.SFXTypes.Vobble:
                mixer = _SFXVobbleMixerGroup;
                return GetVobbleClip(action);
            case Variables.SFXTypes.Gump:
                mixer = _SFXGumpMixerGroup;
                return GetGumpClip(action);
            case Variables.SFXTypes.Ubb:
                mixer = _SFXUbbMixerGroup;
                return GetUbbClip(action);
            case Variables.SFXTypes.SlitherSucker:
                mixer = _SFXSlitherMixerGroup;
                return GetSlitherSuckerClip(action);
            case Variables.SFXTypes.Orro:
                mixer = _SFXOrroMixerGroup;
                return GetOrroClip(action);
            case Variables.SFXTypes.Environment:
                // Environment collisions go to the player mixer group, while walls and props go to
                // the environment group.
                mixer = _SFXPlayerMixerGroup;
                return GetEnvironmentClip(action);
            case Variables.SFXTypes.Wall:
                mixer = _SFXEnvironmentMixerGroup;
                return GetWallClip(action);
            case Variables.SFXTypes.Prop:
                mixer = _SFXEnvironmentMixerGroup;
                return GetPropClip(action);
            case Variables.SFXTypes.UI:
                mixer = _SFXUIMixerGroup;
                return GetUIClip(action);
            default:
                // Any type not handled here yields a null clip, and the callers then return
                // without playing anything.
                mixer = _SFXMixerGroup;
                return null;
        }
    }

    /// <summary>
    /// Returns the Misc sound according to the action they are doing
    /// </summary>
    /// <param name="action">Action of the sound to play </param>
    /// <returns></returns>
    private AudioClip GetMiscClip(Variables.SFXActions action)
    {
        AudioClip clip = null;
        switch (action)
        {
            case Variables.SFXActions.Swallow:
                // With no +1 this picks files 00 to 09, unlike the other sets, which start at 01.
                clip = Resources.Load<AudioClip>("SFX/Eat/Player_Eat_Small_0" + UnityEngine.Random.Range(0, 10));
                break;
            case Variables.SFXActions.CollideFlesh:
                clip = Resources.Load<AudioClip>("SFX/Eat/Player_Eat_Big_0" + UnityEngine.Random.Range(0, 10));
                break;
            case Variables.SFXActions.WakeUp:
                clip = Resources.Load<AudioClip>("SFX/Eat/Ripping_SFX");
                break;
            case Variables.SFXActions.RegenFlesh:
                clip = Resources.Load<AudioClip>("PlayerSFX/Hurt/Player_Hurt_Egg_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break;
        }
        return clip;
    }

    /// <summary>
    /// Returns the Vobble sound according to the action they are doing
    /// </summary>
    /// <param name="action">Action of the sound to play </param>
    /// <returns></returns>
    private AudioClip GetVobbleClip(Variables.SFXActions action)
    {
        AudioClip clip = null;
        switch (action)
        {
            case Variables.SFXActions.Attack:
                clip = Resources.Load<AudioClip>("SFX/Vobble/Vobble_Attack_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break;
            case Variables.SFXActions.StartAttack:
                clip = Resources.Load<AudioClip>("SFX/Vobble/Vobble_SkinOff_0" + (UnityEngine.Random.Range(0, 4) + 1));
                break;
            case Variables.SFXActions.EndAttack:
                clip = Resources.Load<AudioClip>("SFX/Vobble/Vobble_MouthClose_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break; 
        }
        return clip;
    }

    /// <summary>
    /// Returns the Gump sound according to the action they are doing
    /// </summary>
    /// <param name="action">Action of the sound to play </param>
    /// <returns></returns>
    private AudioClip GetGumpClip(Variables.SFXActions action)
    {
        AudioClip clip = null;
        switch (action)
        {
            case Variables.SFXActions.Attack:
                clip = Resources.Load<AudioClip>("SFX/Gump/Gump_Attack_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break;
        }
        return clip;
    }

    /// <summary>
    /// Returns the Ubb sound according to the action they are doing
    /// </summary>
    /// <param name="action">Action of the sound to play </param>
    /// <returns></returns>
    private AudioClip GetUbbClip(Variables.SFXActions action)
    {
        AudioClip clip = null;
        switch (action)
        {
            case Variables.SFXActions.Swallow:
                clip = Resources.Load<AudioClip>("SFX/Ubb/Ubb_Swallow_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break;
            case Variables.SFXActions.Bounce:
                clip = Resources.Load<AudioClip>("SFX/Ubb/Ubb_Bounce_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break;
        }
        return clip;
    }

    /// <summary>
    /// Returns the SlitherSucker sound according to the action they are doing
    /// </summary>
    /// <param name="action">Action of the sound to play </param>
    /// <returns></returns>
    private AudioClip GetSlitherSuckerClip(Variables.SFXActions action)
    {
        AudioClip clip = null;
        switch (action)
        {
            case Variables.SFXActions.Swallow:
                clip = Resources.Load<AudioClip>("SFX/SlitherSucker/Slithersucker_Suck_0" + (UnityEngine.Random.Range(0, 4) + 1));
                break;
            case Variables.SFXActions.Bounce:
                clip = Resources.Load<AudioClip>("SFX/SlitherSucker/Slithersucker_Release_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break;
        }
        return clip;
    }

    /// <summary>
    /// Returns the Orro sound according to the action they are doing
    /// </summary>
    /// <param name="action">Action of the sound to play </param>
    /// <returns></returns>
    private AudioClip GetOrroClip(Variables.SFXActions action)
    {
        AudioClip clip = null;
        switch (action)
        {
            case Variables.SFXActions.WakeUp:
                clip = Resources.Load<AudioClip>("SFX/Orro/SFX_Orro_Kiss");
                break;
            case Variables.SFXActions.StartAttack:
                clip = Resources.Load<AudioClip>("SFX/Orro/SFX_Orro_RevealTeeth");
                break;
            case Variables.SFXActions.Attack:
                // This name has no zero padding, so files from Orro_Chomp_0 to Orro_Chomp_13 are
                // picked.
                clip = Resources.Load<AudioClip>("SFX/Orro/Orro_Chomp_" + UnityEngine.Random.Range(0, 14));
                break;
            case Variables.SFXActions.Move:
                clip = Resources.Load<AudioClip>("SFX/Orro/Orro_Movement_0" + (UnityEngine.Random.Range(0, 8) + 1));
                break;
        }
        return clip;
    }

    /// <summary>
    /// Returns the Environment sound according to the action they are doing
    /// </summary>
    /// <param name="action">Action of the sound to play </param>
    /// <returns></returns>
    private AudioClip GetEnvironmentClip(Variables.SFXActions action)
    {
        AudioClip clip = null;
        switch (action)
        {
            case Variables.SFXActions.CollideRock:
                clip = Resources.Load<AudioClip>("SFX/Environment/SFX_PLR_CollideWallRock_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break;
            case Variables.SFXActions.CollideFlesh:
                clip = Resources.Load<AudioClip>("SFX/Environment/SFX_PLR_CollideWallFlesh_0" + (UnityEngine.Random.Range(0, 7) + 1));
                break;
        }
        return clip;
    }

    /// <summary>
    /// Returns the Wall sound according to the action they are doing
    /// </summary>
    /// <param name="action">Action of the sound to play </param>
    /// <returns></returns>
    private AudioClip GetWallClip(Variables.SFXActions action)
    {
        AudioClip clip = null;
        switch (action)
        {
            case Variables.SFXActions.CollideRock:
                clip = Resources.Load<AudioClip>("SFX/Walls/SFX_AMB_WallStoneBreak_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break;
            case Variables.SFXActions.CollideFlesh:
                clip = Resources.Load<AudioClip>("SFX/Walls/SFX_AMB_WallBreakBone_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break;
            case Variables.SFXActions.RegenRock:
                clip = Resources.Load<AudioClip>("SFX/Walls/SFX_AMB_WallFleshGrow_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break; 
            case Variables.SFXActions.RegenFlesh:
                clip = Resources.Load<AudioClip>("SFX/Walls/SFX_AMB_WallFleshGrow_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break;
        }
        return clip;
    }

    /// <summary>
    /// Returns the Prop sound according to the action they are doing
    /// </summary>
    /// <param name="action">Action of the sound to play </param>
    /// <returns></returns>
    private AudioClip GetPropClip(Variables.SFXActions action)
    {
        AudioClip clip = null;
        switch (action)
        {
            case Variables.SFXActions.Bounce:
                clip = Resources.Load<AudioClip>("SFX/Props/SFX_AMB_BulbBounce_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break;
            case Variables.SFXActions.CollideRock:
                clip = Resources.Load<AudioClip>("SFX/Props/SFX_AMB_ScaredyWorms_Scared_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break;
            case Variables.SFXActions.RegenRock:
                clip = Resources.Load<AudioClip>("SFX/Props/SFX_AMB_ScaredyWormsOut_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break;
            case Variables.SFXActions.CollideFlesh:
                clip = Resources.Load<AudioClip>("SFX/Props/SFX_AMB_WombTendrilsDown_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break;
            case Variables.SFXActions.RegenFlesh:
                clip = Resources.Load<AudioClip>("SFX/Props/SFX_AMB_WombTendrilsUp_0" + (UnityEngine.Random.Range(0, 5) + 1));
                break;
            case Variables.SFXActions.Move:
                clip = Resources.Load<AudioClip>("SFX/Props/SFX_AMB_BurrowWorm_0" + (UnityEngine.Random.Range(0, 4) + 1));
                break;
            case Variables.SFXActions.WakeUp:
                clip = Resources.Load<AudioClip>("SFX/Props/SFX_AMB_BloodTrumpets_0" + (UnityEngine.Random.Range(0, 4) + 1));
                break;
        }
        return clip;
    }
    
    /// <summary>
    /// Returns the UI sound according to the action they are doing
    /// </summary>
    /// <param name="action">Action of the sound to play </param>
    /// <returns></returns>
    private AudioClip GetUIClip(Variables.SFXActions action)
    {
        AudioClip clip = null;
        switch (action)
        {
            case Variables.SFXActions.StartAttack:
                clip = Resources.Load<AudioClip>("SFX/UI/SFX_UI_Confirm");
                break;
            case Variables.SFXActions.EndAttack:
                clip = Resources.Load<AudioClip>("SFX/UI/SFX_UI_Back");
                break;
            case Variables.SFXActions.Move:
                clip = Resources.Load<AudioClip>("SFX/UI/SFX_UI_Hover");
                break;
        }
        return clip;
    }

    /// <summary>
    /// Starts a sound in a sound system
    /// </summary>
    /// <param name="clip">AudioClip to play</param>
    /// <param name="spatialBlend">3D / 2D sound blend</param>
    /// <param name="location">Position where to start the sound</param>
    /// <param name="mixer">AudioMixerGroup for the system to play the sound on</param>
    private void PlaySFX(AudioClip clip, float spatialBlend, Vector3 location, AudioMixerGroup mixer)
    {
        // Callers make sure the idle list is not empty before this runs, either by using a free
        // source or by freeing the oldest one.
        AudioSource source = _idleSFXSounds[0];
        _idleSFXSounds.RemoveAt(0);
        source.outputAudioMixerGroup = mixer;
        source.transform.position = location;
        source.clip = clip;
        source.spatialBlend = spatialBlend;
        source.Play();
        // Sources return to the idle list only through StopOldestSFXSound. A sound that finishes
        // on its own stays in the playing list until it is reused as the oldest.
        _playingSFXSounds.Add(source);
    }

    /// <summary>
    /// Stop the oldest sound that is currently playing when all the AudioSource components are busy in PlaySFX
    /// </summary>
    private void StopOldestSFXSound()
    {
        // The playing list keeps start order, so index 0 is always the longest-running sound. It
        // is empty only if the pool size is zero.
        AudioSource source = _playingSFXSounds[0];
        _playingSFXSounds.RemoveAt(0);
        source.Stop();
        _idleSFXSounds.Add(source);
    }

    /// <summary>
    /// Starts a second track in the second level for when the player interacts with some game triggers.
    /// </summary>
    /// <param name="eventTrigger">Event trigger of the interaction</param>
    public void StartGameEvent(Variables.GameTriggers eventTrigger)
    {
        switch (eventTrigger)
        {
            case Variables.GameTriggers.ExitOrroCave:
                // During a chase the stealth bus keeps the level the crossfade gave it, so opening
                // it here would override the fade.
                if (!_inChase)
                {
                    _musicMixer.SetFloat(Variables.AudioVariables.ZONE2VOLUMENAMES[1], _musicPlaying);
                }
                _orroStealth.Play();
                break;
            case Variables.GameTriggers.OrroWall:
                StartCoroutine(SilenceFirstZoneMusic());
                break;
            case Variables.GameTriggers.OrroFightWall:
                // The counter is raised before the offset is read, so the chase jumps to the new
                // wall's section only if playback has not reached it yet. It must stay within the
                // bounds of CHASEMUSICSTARTTIME.
                _brokenWalls++;
                if (_inChase && _orroChase.time < Variables.AudioVariables.CHASEMUSICSTARTTIME[_brokenWalls])
                {
                    _orroChase.time = Variables.AudioVariables.CHASEMUSICSTARTTIME[_brokenWalls];
                }
                break;
            case Variables.GameTriggers.NurseryWall:
                StartCoroutine(SilenceSecondZoneMusic());
                break;
            case Variables.GameTriggers.EnterOrroCave:
                break;
        }
    }

    /// <summary>
    /// Restoring a checkpoint silences zone music right away, without a fade. IDs from 4 up end the
    /// first zone, and IDs from 5 up also end the second zone's chase track.
    /// </summary>
    public void SetZonesByCheckpointID(int id)
    {
        if (id >= 4)
        {
            _musicMixer.SetFloat(Variables.AudioVariables.MUSICZONEVOLUMENAMES[0], _musicSilenced);
            for (int i = 0; i < _musicSources.Length; i++)
            {
                _musicSources[i].Stop();
            }
        }
        if (id >= 5)
        {
            _musicMixer.SetFloat(Variables.AudioVariables.MUSICZONEVOLUMENAMES[1], _musicSilenced);
            _orroChase.Stop();
        }
    }
}
