/*
 * Sets up the level: it shows the tutorials when the saved flag asks for them, builds the
 * navigation grid, and prepares every child breakable wall around that grid. It answers path
 * queries through the grid. On stage changes and game events it tells every wall, so each wall can
 * decide whether to open; the Fetus stage also shows extra set dressing and deactivates one wall.
 * Checkpoint loads reset the regenerative walls by ID, and the first-wall event fades the
 * tutorials out.
 */
using System.Collections;
using UnityEngine;

public class LevelController : MonoBehaviour
{ 
    [Header("Level Data")]
    [SerializeField] private Vector3 _worldCenter = new Vector2(0, 0);
    [SerializeField] private Vector2 _worldSize = new Vector2(200, 200);

    [Header("Grid Data")]
    [SerializeField] private float _nodeRadius = 1;
    [SerializeField] private LayerMask _environmentMask = default;

    [Header("Level Components")]
    [SerializeField] private GameObject _Stage6SetDressing = default;
    [SerializeField] private BreakableWall _orroWallForStage6 = default;
    [SerializeField] private BreakableWall[] _regenerativeWalls = default;
    [SerializeField] private SpriteRenderer[] _tutorials = default;

    /// <summary>
    /// A copy of the serialized size, set in Init, that other objects read through the game
    /// manager.
    /// </summary>
    public Vector2 WorldSize { get; private set; }


    private BreakableWall[] _breakableWalls;
    private LevelGridSystem _levelGridSystem;
    private GameManager _gameManager;

    public void Init(GameManager gameManager)
    {
        _gameManager = gameManager;

        if (Variables.GameStats.showTutorial)
        {
            for (int i = 0, count = _tutorials.Length; i < count; i++)
            {
                _tutorials[i].gameObject.SetActive(true);
            }
        }

        WorldSize = _worldSize;

        _breakableWalls = GetComponentsInChildren<BreakableWall>();
        for (int i = 0, count = _breakableWalls.Length; i < count; i++)
        {
            // Walls are called before and after the grid is built, so these three steps must stay
            // in this order.
            _breakableWalls[i].PreGridInit(this);
        }
        _levelGridSystem = new LevelGridSystem(transform.position + _worldCenter, _worldSize, _nodeRadius, _environmentMask);
        for (int i = 0, count = _breakableWalls.Length; i < count; i++)
        {
            _breakableWalls[i].PostGridInit();
        }
        
        // Applies the current stage to the walls. This reads stageState, so the game manager must
        // set it before calling Init.
        StartStageChange();
        
        GameEventTrigger[] gameEventTriggers = GetComponentsInChildren<GameEventTrigger>();
        for (int j = 0; j < gameEventTriggers.Length; j++)
        {
            gameEventTriggers[j].Init(this);
        }
    }

    public Vector3 GetBestPointFromTo(Vector2 startPosition, Vector2 endPosition, int layersToIgnore, out bool foundPath, out bool foundTarget, out Vector3 closestPoint)
    {
        return _levelGridSystem.GetBestPointFromTo(startPosition, endPosition, layersToIgnore, out foundPath, out foundTarget, out closestPoint);
    }
    
    public void StartStageChange()
    {
        Variables.StageState state = _gameManager.stageState;
        for (int i = 0, count = _breakableWalls.Length; i < count; i++)
        {
            _breakableWalls[i].TrySetOpenableWall(state);
        }
        
        // Checkpoint loads also reach this through StartStageChange, so loading into Fetus has the
        // same effect.
        if(state == Variables.StageState.Fetus)
        {
            _Stage6SetDressing.SetActive(true);
            _orroWallForStage6.DeactivateWall();
        }
    }

    public void SetWallsByCheckpointID(int id)
    {
        // Each threshold resets one more regenerative wall, so a higher ID includes all the lower
        // ones: ID 5 resets walls 0, 1 and 2. ID 6 needs four entries in the array.
        if(id >= 1)
        {
            _regenerativeWalls[0].ReSetOpenableWall(Variables.StageState.Length, false, true);
        }
        if(id >= 2)
        {
            _regenerativeWalls[1].ReSetOpenableWall(Variables.StageState.Length, false, true);
        }
        if(id >= 5)
        {
            _regenerativeWalls[2].ReSetOpenableWall(Variables.StageState.Length, false, true);
        }
        if(id >= 6)
        {
            _regenerativeWalls[3].ReSetOpenableWall(Variables.StageState.Length, false, true);
        }
    }

    public void TriggerGameEvent(Variables.GameTriggers eventTrigger)
    {
        _gameManager.TriggerGameEvent(eventTrigger);
    }

    public void StartGameEvent(Variables.GameTriggers eventTrigger)
    {
	    for (int i = 0, count = _breakableWalls.Length; i < count; i++)
        {
            _breakableWalls[i].EventWasTriggered(eventTrigger);
        }
        // Runs only once per session: the static flag is cleared first, so later FirstWall events
        // and later scene loads keep the tutorials hidden.
        if(Variables.GameStats.showTutorial && eventTrigger == Variables.GameTriggers.FirstWall)
        {
            Variables.GameStats.showTutorial = false;
            StartCoroutine(HideTutorials());
        }
    }

    /// <summary>
    /// Lowers every tutorial's alpha from 1 at 2 per second, taking about half a second. The first
    /// frame keeps full alpha, and the last step may go below zero before the objects are disabled.
    /// </summary>
    private IEnumerator HideTutorials()
    {
        float alpha = 1f;

        while(alpha > 0)
        {
            yield return null;
            alpha -= Time.deltaTime * 2;
            for (int i = 0, count = _tutorials.Length; i < count; i++)
            {
                Color color = _tutorials[i].color;
                color.a = alpha;
                _tutorials[i].color = color;
            }
        }
        for (int i = 0, count = _tutorials.Length; i < count; i++)
        {
            _tutorials[i].gameObject.SetActive(false);
        }
    }
    
    
    public void PlaySFX2D(Variables.SFXTypes type, Variables.SFXActions action)
    {
        _gameManager.PlaySFX2D(type, action);
    }
    
    public void PlaySFX3D(Variables.SFXTypes type, Variables.SFXActions action, Vector3 location)
    {
        _gameManager.PlaySFX3D(type, action, location);
    }
}
