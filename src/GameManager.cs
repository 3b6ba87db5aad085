/*
 * Owns the scene's controllers and drives them. Start initialises each controller with this
 * manager and then places the player from a checkpoint; Update and FixedUpdate pass delta time to
 * the controllers that tick. Other objects reach audio, UI, player and level through its
 * pass-through methods, and a static instance points at the manager in charge. Stage advances and
 * game triggers fan out to every controller in a fixed order. Both may raise the saved checkpoint
 * ID in Variables.GameStats, a static value that survives the scene reload Restart performs when
 * the player dies.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    [Header("Debugs")]
    [SerializeField] private bool _startFromCheckpoint = default;
    /// <summary>
    /// Editor override: when _startFromCheckpoint is set, Init loads this index instead of the
    /// saved one.
    /// </summary>
    [SerializeField] private int _checkpoinNum = default;
    
    [Header("Manager Components")]
    [SerializeField] private LevelController _levelController = default;
    [SerializeField] private AIController _aiController = default;
    [SerializeField] private UIController _uiController = default;
    [SerializeField] private PlayerController _playerController = default;
    [SerializeField] private CameraController _cameraController = default;
    [SerializeField] private AudioController _audioController = default; 

    [Header("Checkpoint Data")]
    [SerializeField] private Transform[] _checkpoints = default;

    /// <summary>
    /// Cast to int, this value indexes the camera size table, the stage sprites and the audio stage
    /// changes, so the enum order matters.
    /// </summary>
    public Variables.StageState stageState { get; private set; }

    private bool gameEnded = false;

    public static GameManager instance;

    /// <summary>
    /// The first manager keeps the static instance, and a later one destroys its own game object.
    /// After a scene reload the old manager is destroyed, and Unity's overloaded null check treats
    /// it as null, so the new manager takes over.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            return;
        }
        if (instance != this)
        {
            Destroy(gameObject);
            return;
        }
    }

    private void Start()
    {
        Init();
    }

    /// <summary>
    /// The stage is set to Zygote before any Init because the camera and the level read stageState
    /// during their own Init. Every controller is set up before LoadFromCheckpoint, which calls
    /// into each of them.
    /// </summary>
    private void Init()
    {
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Confined;

        stageState = Variables.StageState.Zygote;

        _levelController.Init(this);
        _aiController.Init(this);
        _playerController.Init(this);
        _uiController.Init(this, (int)stageState);
        _cameraController.Init(this);
        _audioController.Init(this);

        // A saved ID of -1, or any out-of-range ID, makes LoadFromCheckpoint return early, so play
        // starts from the scene's own layout at Zygote.
        int checkpointID = Variables.GameStats.CheckpointID;
        if (_startFromCheckpoint)
        {
            checkpointID = _checkpoinNum;
        }
        LoadFromCheckpoint(checkpointID);
    }

    private void Update()
    {
        // The debug keys and the audio debug tick run only inside the editor.
        if (Application.isEditor)
        {
            DebugCheckpoints();
            _audioController.DebugTick();
        }

        float deltaTime = Time.deltaTime;
        _playerController.Tick(deltaTime);
        _uiController.Tick(deltaTime);
        _aiController.Tick(deltaTime);
    }

    private void FixedUpdate()
    {
        float fixedDeltaTime = Time.fixedDeltaTime;
        _playerController.FixedTick(fixedDeltaTime);
        _aiController.FixedTick(fixedDeltaTime);
        _cameraController.FixedTick();
    }

    private void Restart()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void Close()
    {
        Application.Quit();
    }

    /// <summary>
    /// The guard means repeated calls start the ending only once. Setting CheckpointID to -1 makes
    /// the next scene load start from the beginning.
    /// </summary>
    public void EndGame(Transform orb)
    {
        if (gameEnded)
            return;
        gameEnded = true;
        Variables.GameStats.CheckpointID = -1;
        _playerController.StartGameEnd(orb);
    }

    public void OrbEaten()
    {
        _audioController.OrbEaten();
        _uiController.OrbEaten();
    }

    public void LoadEndingScene()
    {
        Cursor.visible = false;
        SceneManager.LoadScene("EndingScene");
    }

    public void LoadMainMenu()
    {
        SceneManager.LoadScene("MainMenu");
    }
    
    public void DirectUpdateStageState(Variables.StageState state) // Para el uso en los checkpoints
    {
        // Zygote skips every controller update, since Init already set that stage up. Other stages
        // go through the same steps as UpdateStageState but leave the saved checkpoint alone, and
        // audio gets false where UpdateStageState passes true.
        stageState = state;
        int stageID = (int)stageState;
        if(stageID == (int)Variables.StageState.Zygote)
        {
            return;
        }

        _cameraController.StartCameraViewChange(stageID);
        _levelController.StartStageChange();
        _aiController.StartStageChange(state);
        _playerController.EvolvePlayer();
        _uiController.SetStageSprite(stageID);
        _audioController.StartStageChange(stageID, false);
    }

    public void UpdateStageState() // Source para las actualizaciones del estado
    {
        // The checkpoint is saved before the controllers are told, so reaching Blastocyst raises
        // the saved ID to 3 on the way.
        stageState += 1;
        int stageID = (int)stageState;
        TryUpdateCheckpoint(stageState);
        _cameraController.StartCameraViewChange(stageID);
        _levelController.StartStageChange();
        _aiController.StartStageChange(stageState);
        _playerController.EvolvePlayer();
        _uiController.SetStageSprite(stageID);
        _audioController.StartStageChange(stageID, true);        
    }

    public Vector2 GetWorldSize()
    {
	    return _levelController.WorldSize;
    }

    public Vector3 GetBestPointFromTo(Vector2 startPosition, Vector2 endPosition, int layersToIgnore, out bool foundPath, out bool foundTarget, out Vector3 closestPoint)
    {
        return _levelController.GetBestPointFromTo(startPosition, endPosition, layersToIgnore, out foundPath, out foundTarget, out closestPoint);
    }
    
    
    //-----------------
    //-----      -----
    //----- Audio -----
    //-----      -----
    //-----------------
    #region Audio
    public void FirstSiblingEaten()
    {
        _audioController.FirstSiblingEaten();
    }
    
    public void PlaySFX2D(Variables.SFXTypes type, Variables.SFXActions action)
    {
        _audioController.PlaySFX2D(type, action);
    }
    
    public void PlaySFX3D(Variables.SFXTypes type, Variables.SFXActions action, Vector3 location)
    {
        _audioController.PlaySFXAtLocation(type, action, location);
    }
    
    /// <summary>
    /// Compares squared distances to avoid a square root, so callers pass the radius squared: a
    /// radius of 10 units is passed as 100.
    /// </summary>
    public void PlaySFX3DInPlayerRadius(Variables.SFXTypes type, Variables.SFXActions action, Vector3 location, float sqrRadius)
    {
        if ((_playerController.transform.position - location).sqrMagnitude > sqrRadius)
        {
            return;
        }
        _audioController.PlaySFXAtLocation(type, action, location);
    }
    
    public void PlayPlayerSFX(Variables.PlayerSFXTypes type)
    {
        _audioController.PlayPlayerSFX(type);
    }
    
    public void UpdateVobbleCombatAudio(int vobbleInCombat)
    {
        _audioController.UpdateVobbleInCombat(vobbleInCombat);
    }
    
    public void UpdateOrroChaseAudio(bool isChasing)
    {
        _audioController.UpdateOrroChaseAudio(isChasing);
    }
    #endregion
    
    
    //-----------------
    //-----    ---------
    //----- UI ---------
    //-----    ---------
    //-----------------
    #region UI
    public void StartDashCooldown()
    {
        _uiController.StartDashCooldown();
    }

    public void EndDashCooldown()
    {
        _uiController.EndDashCooldown();
    }

    public void SetNutrientsPercentage(float percentage, bool setDirectly)
    {
        _uiController.SetNutrientsPercentage(percentage, setDirectly);
    }
    #endregion
    
    //-----------------------
    //-----            --------
    //----- Player Controller -----
    //-----            --------
    //-----------------------
    #region PlayerController
    public float GetDashPercentage()
    {
        return _playerController.DashPercentage;
    }

    public Vector3 GetPlayerPosition()
    {
        return _playerController.transform.position;
    }

    public GameObject GetPlayerObject()
    {
        return _playerController.gameObject;
    }

    public PlayerController GetPlayerController()
    {
        return _playerController;
    }

    public void FeedPlayer(int nutrients)
    {
        _playerController.FeedPlayer(nutrients);
    }

    public void PlayerIsDead()
    {
        // Death reloads the active scene, and Init then resumes from the saved checkpoint ID.
        Restart();
    }
    #endregion
    
    //--------------------------
    //-----                -------
    //----- GameEventTrigger -------
    //-----                -------
    //--------------------------
    #region GameEventTrigger
    public void TriggerGameEvent(Variables.GameTriggers eventType)
    {
        // Replaying past triggers during a checkpoint load also runs through here. This is
        // harmless because TryUpdateCheckpoint only ever raises the saved ID.
        TryUpdateCheckpoint(eventType);

        _aiController.StartGameEvent(eventType);
        _levelController.StartGameEvent(eventType);
        _playerController.StartGameEvent(eventType);
        _cameraController.StartGameEvent(eventType);
        _audioController.StartGameEvent(eventType);
    }
    #endregion
    #region Checkpoints 
    //----------------------------------
    //-----                     --------
    //----- LOAD FROM CHECKPOINTS --------
    //-----                     --------
    //----------------------------------
    private void LoadFromCheckpoint(int id)
    {
        // IDs must fall inside both the scene's checkpoint transforms and the shared checkpoint
        // table, so the two arrays may differ in length.
        if (id < 0 || id >= _checkpoints.Length || id >= Variables.GeneralVariables.checkpointInfos.Length)
            return;
        Variables.CheckpointInfo checkpoint = Variables.GeneralVariables.checkpointInfos[id];
        _playerController.transform.position = _checkpoints[id].position;
        // The order is: move and evolve the player, set the stage, replay the checkpoint's
        // triggers as if they had fired, and only then set Orro's state, the walls and the audio
        // zones.
        _playerController.DirectEvolve(checkpoint.state);

        DirectUpdateStageState(checkpoint.state);

        for (int i = 0; i < checkpoint.gameTriggers.Length; i++)
        {
            TriggerGameEvent(checkpoint.gameTriggers[i]);
        }

        _aiController.DirectSetOrroState(checkpoint.orroSpawn);
        _levelController.SetWallsByCheckpointID(id);
        _audioController.SetZonesByCheckpointID(id);

    }

    /// <summary>
    /// Reaching Blastocyst through a stage advance raises the saved ID to 3; an ID that is already
    /// higher is kept.
    /// </summary>
    private void TryUpdateCheckpoint(Variables.StageState state)
    {
        if (state == Variables.StageState.Blastocyst && Variables.GameStats.CheckpointID < 3)
        {
            Variables.GameStats.CheckpointID = 3;
        }
    }

    private void TryUpdateCheckpoint(Variables.GameTriggers eventType)
    {
        // Each trigger maps to one ID: FirstWall 0, FourCellWall 1, MorulaWall 2, ExitOrroCave 4,
        // NurseryWall 5, ExitNurseryWall 6. The saved ID only goes up, so at 4 a MorulaWall
        // trigger leaves it at 4.
        switch(eventType)
        {
            case Variables.GameTriggers.FirstWall:
                if (Variables.GameStats.CheckpointID >= 0)
                    break;
                Variables.GameStats.CheckpointID = 0;
                break;
            case Variables.GameTriggers.FourCellWall:
                if (Variables.GameStats.CheckpointID >= 1)
                    break;
                Variables.GameStats.CheckpointID = 1;
                break;
            case Variables.GameTriggers.MorulaWall:
                if (Variables.GameStats.CheckpointID >= 2)
                    break;
                Variables.GameStats.CheckpointID = 2;
                break;
            case Variables.GameTriggers.ExitOrroCave:
                if (Variables.GameStats.CheckpointID >= 4)
                    break;
                Variables.GameStats.CheckpointID = 4;
                break;
            case Variables.GameTriggers.NurseryWall:
                if (Variables.GameStats.CheckpointID >= 5)
                    break;
                Variables.GameStats.CheckpointID = 5;
                break;
            case Variables.GameTriggers.ExitNurseryWall:
                if (Variables.GameStats.CheckpointID >= 6)
                    break;
                Variables.GameStats.CheckpointID = 6;
                break;
        }
    }

    /// <summary>
    /// In the editor, keys 1 to 7 write checkpoint IDs 0 to 6 and reload the scene. Only the first
    /// of these keys pressed in a frame counts.
    /// </summary>
    private void DebugCheckpoints()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            Variables.GameStats.CheckpointID = 0;
            Restart();
            return;
        }

        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            Variables.GameStats.CheckpointID = 1;
            Restart();
            return;
        }

        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            Variables.GameStats.CheckpointID = 2;
            Restart();
            return;
        }

        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            Variables.GameStats.CheckpointID = 3;
            Restart();
            return;
        }

        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            Variables.GameStats.CheckpointID = 4;
            Restart();
            return;
        }

        if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            Variables.GameStats.CheckpointID = 5;
            Restart();
            return;
        }

        if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            Variables.GameStats.CheckpointID = 6;
            Restart();
            return;
        }
    }
    #endregion
}
