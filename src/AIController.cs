/*
 * Runs every enemy and enemy spawner in the level from one object. Init loads the shared stencil
 * materials and sprites, gathers the child way points, enemies and spawners, and initialises each
 * one with this controller; after that, Tick and FixedTick fan out to them. Enemies call back in
 * for directions, path queries, way point choices, flee directions, sounds and stage state, and
 * most of these pass through to the game manager. Stage changes and game events prune spawners and
 * enemies and route events to the two registered Orro controllers.
 */
using UnityEngine;
using UnityEngine.Experimental.U2D.IK;

public class AIController : MonoBehaviour
{
    // ATTRIBUTES
    [Header("Enemy Templates")]
    [SerializeField] private NotyController _notyTemplate;
    [SerializeField] private NootyController _nootyTemplate;
    [SerializeField] private UbbController _ubbTemplate;
    [SerializeField] private GumpController _gumpTemplate;
    [SerializeField] private GumpSuckerController _gumpSuckerTemplate;
    [SerializeField] private VobbleController _vobbleTemplate;
    [SerializeField] private SlitherSuckerController _slitherTemplate;
    [SerializeField] private UbbleController _ubbleTemplate;
    [SerializeField] private SiblingsController _zygoteTemplate;
    [SerializeField] private SiblingsController _4CellTemplate;
    [SerializeField] private SiblingsController _morulaTemplate;
    [SerializeField] private SiblingsController _blastocystTemplate;

    [Header("Orro Data")]
    [SerializeField] private Transform _orroChaseTransform = default;
    [SerializeField] private Transform _orroStage4Transform = default;
    [SerializeField] private Transform _orroStage6Transform = default;
    [SerializeField] private Transform _orroWall_1_2_3_Trailransform = default;
    [SerializeField] private Transform _orroWall4Trailransform = default;
    /// <summary>
    /// Count of Vobbles now in combat, raised and lowered by UpdateVobbleCombat and passed to the
    /// game manager's combat audio.
    /// </summary>
    private int _vobbleInCombat;
    /// <summary>
    /// Set once by SiblingEaten and never cleared, so the first-sibling response happens at most
    /// once.
    /// </summary>
    private bool _firstsiblingEaten;

    [Header("Fleeing Data")]
    [SerializeField] private LayerMask _obstacleMask = 0;
    [SerializeField] private float _fleeingWallDetection = 2f;
    /// <summary>
    /// Rotation offsets in degrees that GetEscapeDirection tries in order, first on one side of the
    /// flee direction and then on the other.
    /// </summary>
    [SerializeField] private float[] _fleeingAngles = new float[] { 30f, 60f, 90f };

    private GameManager _gameManager;

    /// <summary>
    /// Every live enemy, whether found under this object in Init or added later by AddNewAI; Tick
    /// and FixedTick walk this list.
    /// </summary>
    private System.Collections.Generic.List<EnemyController> _spawnedEnemies;
    private OrroController _orro;
    /// <summary>
    /// Second Orro slot, filled by SetOrroController with isEaten true; only this slot receives
    /// ExitNurseryWall and the Stage06 stage-6 call.
    /// </summary>
    private OrroController _orroEaten;
    private AIWayPoint[] _aiWayPoints;
    private System.Collections.Generic.List<IEnemySpawner> _enemySpawners;

    private IKManager2D _ikManager2D;

    /// <summary>
    /// Revealed target shared by all enemies through the getters below; the flag alone says whether
    /// the stored position counts.
    /// </summary>
    private bool _existsRevealedTarget;
    private Vector3 _revealedTarget;

    private Material _stencilSpriteMaterial;
    private Material _stencilWallSpriteMaterial;
    private Sprite[] _notySprites;
    private Sprite[] _vobbleBodySprites;
    private Sprite _slitherSuckerBodySprite;

    // Unity Methods
    public void Init(GameManager gameManager)
    {
        // Must run before Tick, FixedTick or any query, since each of them uses the game manager,
        // lists or arrays filled here.
        _gameManager = gameManager;

        // Set needed data
        _ikManager2D = GetComponent<IKManager2D>();

        // Materials load before enemies are initialised because each enemy's Init receives the
        // basic stencil material.
        _stencilSpriteMaterial = Resources.Load<Material>("StencilBasicSprite");
        _stencilWallSpriteMaterial = Resources.Load<Material>("StencilWallsSprite");
        _notySprites = Resources.LoadAll<Sprite>("Noty");
        _vobbleBodySprites = Resources.LoadAll<Sprite>("VobbleBody");
        // Only the first sprite under the SlitherSuckerBody resource path is kept.
        _slitherSuckerBodySprite = Resources.LoadAll<Sprite>("SlitherSuckerBody")[0];

        // Seek all way points that exist in the level
        _aiWayPoints = GetComponentsInChildren<AIWayPoint>();

        // Enemies already placed under this object form the starting list, each initialised with
        // no spawner.
        EnemyController[] enemies = GetComponentsInChildren<EnemyController>();
        _spawnedEnemies = new System.Collections.Generic.List<EnemyController>(enemies);
        for (int i = 0; i < enemies.Length; i++)
        {
            _spawnedEnemies[i].Init(this, _stencilSpriteMaterial, null);
        }

        // Spawners are initialised only after the enemy list exists, so the list is ready for any
        // AddNewAI call they make.
        IEnemySpawner[] spawners = gameObject.GetInterfacesInChildren<IEnemySpawner>();
        _enemySpawners = new System.Collections.Generic.List<IEnemySpawner>(spawners);
        for (int i = 0; i < _enemySpawners.Count; i++)
        {
            _enemySpawners[i].Init(this);
        }
    }

    public void Tick(float deltaTime)
    {
        // Enemies update before spawners, so an enemy a spawner adds during this frame first ticks
        // on the next frame.
        for (int i = 0; i < _spawnedEnemies.Count; i++)
        {
            _spawnedEnemies[i].Tick(deltaTime);
        }

        for (int i = 0; i < _enemySpawners.Count; i++)
        {
            _enemySpawners[i].Tick(deltaTime);
        }

    }

    public void FixedTick(float fixedDeltaTime)
    {
        // Only enemies get the physics step; spawners have no fixed tick.
        for (int i = 0; i < _spawnedEnemies.Count; i++)
        {
            _spawnedEnemies[i].FixedTick(fixedDeltaTime);
        }
    }

    public void AddIKSolver(FabrikSolver2D ikSolver)
    {
        // The solver joins the IKManager2D on this object, so its chain is solved together with
        // every other registered chain.
        _ikManager2D.AddSolver(ikSolver);
    }

    public void RemoveIKSolver(FabrikSolver2D ikSolver)
    {
        _ikManager2D.RemoveSolver(ikSolver);
    }

    // PUBLIC METHODS
    public void AddNewAI(EnemyController enemy, IEnemySpawner spawner = null)
    {
        // The enemy joins the tick list and is then initialised with the basic stencil material
        // and its spawner, which is null by default, as for enemies placed in the level.
        _spawnedEnemies.Add(enemy);

        // Init enemy
        enemy.Init(this, _stencilSpriteMaterial, spawner);
    }

    public Material GetStencilMaterial(bool isBasic = true)
    {
        // True gives the basic stencil material that every enemy receives in Init; false gives the
        // wall variant.
        if (isBasic)
        {
            return _stencilSpriteMaterial;
        }
        else
        {
            return _stencilWallSpriteMaterial;
        }
    }

    public void DestroyAI(EnemyController enemyAI, IEnemySpawner spawner)
    {
        // Equals(null) also catches a spawner that is a destroyed Unity object, which the plain
        // null test on the interface reference misses; only a live spawner is told that its enemy
        // is gone.
        if (spawner != null && !spawner.Equals(null))
        {
            spawner.EnemyDestroyed();
        }

        // The enemy leaves the tick list before its GameObject is destroyed.
        _spawnedEnemies.Remove(enemyAI);
        GameObject.Destroy(enemyAI.gameObject);
    }

    public Sprite GetNotySprite()
    {
        // Random.Range with int arguments excludes the upper bound, so any loaded Noty sprite can
        // be picked and the index stays in range.
        return _notySprites[Random.Range(0, _notySprites.Length)];
    }

    public Sprite GetVobbleBodySprite(int index)
    {
        return _vobbleBodySprites[index];
    }

    public Sprite GetSlitherSuckerBodySprite()
    {
        return _slitherSuckerBodySprite;
    }

    public Vector3 GetTargetDirection(Transform origin, Transform target)
    {
        // Not normalised: the length of the result is the distance between the two transforms.
        return target.position - origin.position;
    }

    public Vector3 GetPlayerDirection(Transform origin)
    {
        return _gameManager.GetPlayerPosition() - origin.position;
    }

    public Vector3 GetBestPointFromTo(Vector2 startPosition, Vector2 endPosition, int layersToIgnore, out bool foundPath, out bool foundTarget, out Vector3 closestPoint)
    {
        return _gameManager.GetBestPointFromTo(startPosition, endPosition, layersToIgnore, out foundPath, out foundTarget, out closestPoint);
    }

    public Vector2 GetEscapeDirection(Vector2 position, Vector2 fleeDirection, ref float sideDirection)
    {
        // Each flee angle rotates fleeDirection about Z and is raycast _fleeingWallDetection units
        // against _obstacleMask, and the first clear ray wins. With angles 30, 60, 90 and side 1,
        // it tests +30, +60 and +90, then flips the side and tests -30, -60 and -90. If all six
        // are blocked, the unrotated fleeDirection is returned without a raycast.
        Vector2 attemptedDirection = fleeDirection;
        for (int i = 0; i < _fleeingAngles.Length; i++)
        {
            attemptedDirection = Quaternion.Euler(0, 0, _fleeingAngles[i] * sideDirection) * fleeDirection;
            RaycastHit2D hit = Physics2D.Raycast(position, attemptedDirection, _fleeingWallDetection, _obstacleMask);
            if (hit.collider == null) { return attemptedDirection; }
        }

        // The flip goes back to the caller through ref, so the next call starts on the new side
        // even if this side fails too.
        sideDirection *= -1f;
        for (int i = 0; i < _fleeingAngles.Length; i++)
        {
            attemptedDirection = Quaternion.Euler(0, 0, _fleeingAngles[i] * sideDirection) * fleeDirection;
            RaycastHit2D hit = Physics2D.Raycast(position, attemptedDirection, _fleeingWallDetection, _obstacleMask);
            if (hit.collider == null) { return attemptedDirection; }
        }

        return fleeDirection;
    }

    public void PlaySFX2D(Variables.SFXTypes type, Variables.SFXActions action)
    {
        _gameManager.PlaySFX2D(type, action);
    }

    public void PlaySFX3D(Variables.SFXTypes type, Variables.SFXActions action, Vector3 location)
    {
        _gameManager.PlaySFX3D(type, action, location);
    }

    public Vector3 GetPlayerPosition()
    {
        return _gameManager.GetPlayerPosition();
    }

    public Variables.StageState GetStageState()
    {
        return _gameManager.stageState;
    }

    public bool ExistsRevealedTarget()
    {
        return _existsRevealedTarget;
    }

    public Vector3 GetRevealedPosition()
    {
        return _revealedTarget;
    }

    public void SetRevealedPosition(Vector3 revealedTarget, bool exists = true)
    {
        _existsRevealedTarget = exists;
        _revealedTarget = revealedTarget;
    }

    public AIWayPoint GetClosestWayPoint(Vector3 position)
    {
        // Point 0 seeds the search, so the array needs at least one point. Squared distances keep
        // the same order as real distances, and with strict less-than a tie keeps the earlier
        // point.
        int bestWayPointIndex = 0;
        float bestMagnitude = (_aiWayPoints[bestWayPointIndex].transform.position - position).sqrMagnitude;
        for (int i = 1; i < _aiWayPoints.Length; i++)
        {
            float currentMagnitude = (_aiWayPoints[i].transform.position - position).sqrMagnitude;
            if (currentMagnitude < bestMagnitude)
            {
                bestWayPointIndex = i;
                bestMagnitude = currentMagnitude;
            }
        }

        return _aiWayPoints[bestWayPointIndex];
        
    }

    #region New Way Points
    public AIWayPoint GetClosestWayPoint(Vector3 position, Variables.WayPointIDs wayPointID)
    {
        // Only points with the given ID compete; if none has it, point 0 is returned whatever its
        // ID.
        int bestWayPointIndex = 0;
        float bestMagnitude = Mathf.Infinity;
        for (int i = 0; i < _aiWayPoints.Length; i++)
        {
            if (_aiWayPoints[i].wayPointID == wayPointID)
            {
                float currentMagnitude = (_aiWayPoints[i].transform.position - position).sqrMagnitude;
                if (currentMagnitude < bestMagnitude)
                {
                    bestWayPointIndex = i;
                    bestMagnitude = currentMagnitude;
                }
            }
        }

        return _aiWayPoints[bestWayPointIndex];
    }

    public AIWayPoint GetClosestWayPointWithoutID(Vector3 position, Variables.WayPointIDs wayPointID)
    {
        // The reverse of the ID search: every point except those with the given ID competes, and
        // the same fallback to point 0 applies.
        int bestWayPointIndex = 0;
        float bestMagnitude = Mathf.Infinity;
        for (int i = 0; i < _aiWayPoints.Length; i++)
        {
            if (_aiWayPoints[i].wayPointID != wayPointID)
            {
                float currentMagnitude = (_aiWayPoints[i].transform.position - position).sqrMagnitude;
                if (currentMagnitude < bestMagnitude)
                {
                    bestWayPointIndex = i;
                    bestMagnitude = currentMagnitude;
                }
            }
        }

        return _aiWayPoints[bestWayPointIndex];
    }
    #endregion

    public AIWayPoint GetClosestInDirection(Vector3 position, Vector3 direction, Variables.WayPointIDs wayPointID)
    {
        // Picks the point with the given ID whose bearing from position makes the smallest angle
        // (0 to 180 degrees) with direction. Distance plays no part, so a far point straight ahead
        // beats a near point 10 degrees off.
        int bestWayPointIndex = 0;
        float minAngle = Mathf.Infinity;
        for (int i = 0; i < _aiWayPoints.Length; i++)
        {
            if (_aiWayPoints[i].wayPointID == wayPointID)
            {
                // The angle is measured from the given position.
                float angle = Vector2.Angle(direction, (_aiWayPoints[i].transform.position - position).normalized);
                if (minAngle > angle)
                {

                    minAngle = angle;
                    bestWayPointIndex = i;
                }
            }
        }

        return _aiWayPoints[bestWayPointIndex];
    }

    public AIWayPoint GetClosestInPositionAndDirection(Vector3 position, Vector3 direction)
    {

        int bestWayPointIndex = 0;
        // Scores are never negative, so point 0 stands unless another scores above this start value.
        float bestScore = 0f;
        for (int i = 0; i < _aiWayPoints.Length; i++)
        {
            float totalScore = 0f;
            
            float distance = (_aiWayPoints[i].transform.position - position).sqrMagnitude;
            // Distance term falls with squared distance: 100 units away gives 10 - 10000/10000 = 9,
            // down to 0 beyond about 316 units, so the closest point scores most.
            totalScore += 10f - Mathf.Clamp(distance / 10_000, 0f, 10f);
            
            // The direction term measures from the given position too.
            float angleScore = Vector2.Dot(direction, (_aiWayPoints[i].transform.position - position).normalized);
            // With a unit direction, a dot from -1 to 1 becomes 0 to 10. At 100 units, a point
            // straight ahead scores 9 + 10 = 19, and one straight behind scores 9 + 0 = 9.
            totalScore += (angleScore + 1) * 5;

            if (totalScore > bestScore)
            {
                bestWayPointIndex = i;
                bestScore = totalScore;
            }
        }

        return _aiWayPoints[bestWayPointIndex];
    }

    public EnemyController GetEnemyTemplate(Variables.Creatures enemyType)
    {
        // The four Siblings templates share one controller type; any creature value not listed
        // here gives null.
        switch (enemyType)
        {
            case Variables.Creatures.Noty:
                return _notyTemplate;
            case Variables.Creatures.Nooty:
                return _nootyTemplate;
            case Variables.Creatures.Ubb:
                return _ubbTemplate;
            case Variables.Creatures.Gump:
                return _gumpTemplate;
            case Variables.Creatures.GumpS:
                return _gumpSuckerTemplate;
            case Variables.Creatures.Vobble:
                return _vobbleTemplate;
            case Variables.Creatures.Slither:
                return _slitherTemplate;
            case Variables.Creatures.Ubble:
                return _ubbleTemplate;
            case Variables.Creatures.Zygote:
                return _zygoteTemplate;
            case Variables.Creatures.FourCell:
                return _4CellTemplate;
            case Variables.Creatures.Morula:
                return _morulaTemplate;
            case Variables.Creatures.Blastocyst:
                return _blastocystTemplate;
            default:
                return null;
        }
    }

    public void TriggerGameEvent(Variables.GameTriggers eventTrigger)
    {
        _gameManager.TriggerGameEvent(eventTrigger);
    }

    public void StartStageChange(Variables.StageState stage)
    {
        // Start from the end as we might remove them during the iteration
        for (int i = _enemySpawners.Count - 1; i >= 0; i--)
        {
            // A spawner that reports it was destroyed for the new stage is dropped, so it gets no
            // more ticks or events.
            if (_enemySpawners[i].TryDestroyOnStateChange(stage))
            {
                _enemySpawners.RemoveAt(i);
            }
        }

        // Relies on the declaration order of StageState: Fetus and every later value mark the
        // first sibling as eaten without audio, so a real eating afterwards plays none.
        if (stage >= Variables.StageState.Fetus)
        {
            SiblingEaten(playAudio: false);
        }
    }

    public void StartGameEvent(Variables.GameTriggers eventTrigger)
    {
        // Every remaining spawner sees the event before any enemy is pruned.
        for (int i = 0; i < _enemySpawners.Count; i++)
        {
            _enemySpawners[i].TriggerEvent(eventTrigger);
        }

        if (eventTrigger == Variables.GameTriggers.ExitOrroCave)
        {
            // Start from the end as we might remove them during the iteration
            for (int i = _spawnedEnemies.Count - 1; i >= 0; i--)
            {
                // Leaving the Orro cave destroys every enemy except Orro controllers.
                if (!(_spawnedEnemies[i] is OrroController))
                {
                    GameObject.Destroy(_spawnedEnemies[i].gameObject);
                    _spawnedEnemies.RemoveAt(i);
                }
            }
        }

        // ExitNurseryWall goes only to the eaten Orro, and every other event goes only to the main
        // Orro; each one is skipped while its slot is empty.
        if (eventTrigger == Variables.GameTriggers.ExitNurseryWall)
        {
            if (_orroEaten != null)
            {
                _orroEaten.TriggerEvent(eventTrigger);
            }
        }
        else
        {
            if (_orro != null)
            {
                _orro.TriggerEvent(eventTrigger);
            }
        }
    }

    public void UpdateVobbleCombat(bool enteringCombat)
    {
        // Each entry is paired with an exit: two Vobbles entering and one leaving leaves the count
        // at 1, which is the value the audio receives.
        if (enteringCombat)
        {
            _vobbleInCombat++;
        }
        else
        {
            _vobbleInCombat--;
        }

        _gameManager.UpdateVobbleCombatAudio(_vobbleInCombat);
    }

    public void SetOrroController(OrroController orro, bool isEaten)
    {
        // One slot per role; registering again for the same role replaces the earlier controller.
        if (isEaten)
        {
            _orroEaten = orro;
        }
        else
        {
            _orro = orro;
        }
    }

    public void UpdateOrroChaseAudio(bool isChasing)
    {
        _gameManager.UpdateOrroChaseAudio(isChasing);
    }

    public void DirectSetOrroState(Variables.OrroCheckpointSpawn orroSpawn)
    {
        // The slots used here must be filled through SetOrroController first: Stage04 uses the
        // main Orro, Stage06 uses both, and other values do nothing.
        switch (orroSpawn)
        {
            case Variables.OrroCheckpointSpawn.Stage04:
                _orro.DirectStage4Event(_orroStage4Transform);
                break;
            case Variables.OrroCheckpointSpawn.Stage06:
                _orro.DirectStage5Event();
                _orroEaten.DirectStage6Event();
                break;
            default:
                break;
        }
    }

    public Transform GetOrroChaseTransform()
    {
        return _orroChaseTransform;
    }

    public Transform GetOrroWallTrail(int wallNumber)
    {
        // Walls below 4 share one trail; wall 4 and any higher number use the wall 4 trail.
        if (wallNumber < 4)
        {
            return _orroWall_1_2_3_Trailransform;
        }
        else
        {
            return _orroWall4Trailransform;
        }
    }

    public Transform GetOrroStage6Transform()
    {
        return _orroStage6Transform;
    }

    public void SiblingEaten(bool playAudio = true)
    {
        // Only the first call has an effect, and audio plays only when that first call asks for
        // it.
        if (_firstsiblingEaten) { return; }

        _firstsiblingEaten = true;

        if (playAudio)
        {
            _gameManager.FirstSiblingEaten();
        }
    }

    private void OnDrawGizmos()
    {
        // Draws the revealed target in the Scene view only while the flag is set.
        if (!_existsRevealedTarget) { return; }

        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(_revealedTarget, 1f);
    }
}
