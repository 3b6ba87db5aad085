/*
 * Drives a segmented enemy through a chain of story stages, switching between a roaming mode,
 * which follows a waypoint graph or a trail target, and a chasing mode, which walks random
 * waypoint neighbours. Game triggers arrive through TriggerEvent and set stage flags (_awaken,
 * _enterCave, _exitCave, _reachedNursery, _exitNursery), each guarding its handler so it runs
 * once, and the DirectStage methods set the earlier flags to skip ahead. AliveTick picks a roaming
 * sub-state or a chase speed, and AliveFixedTick steers the head and pulls each later segment to a
 * set distance behind the one before it. Once eaten, DeadFixedTick drags every segment into the
 * eater, destroying each on arrival, and then bursts the enemy.
 */
using UnityEngine;
using Variables;
using Random = UnityEngine.Random;
using Cinemachine;
using TMPro;

/// <summary>
/// Init replaces the inherited _rigidbody with the head segment's body, so all physics movement
/// acts on _orroBody[0].
/// </summary>
public class OrroController : EnemyController
{
    //--Variables

    [Header("Orro Type")]
    [SerializeField] private bool _isEaten = false;

    /// <summary>
    /// Spawned once at each segment as it is destroyed while being eaten.
    /// </summary>
    [SerializeField] private ParticleSystem _orroChunks = null;

    [Header("Orro Body Data")]
    [SerializeField] private Transform[] _orroBody = null;
    /// <summary>
    /// Rest distance of each segment from the previous one, filled once by PrepareOrroBody; index 0
    /// is always 0.
    /// </summary>
    private float[] _bodyOffsets = null;

    [Header("Player Detection Data")]
    [SerializeField] private float _slowerMaximumVelocity = 5f;
    [SerializeField] private float _slowMaximumVelocity = 6f;
    [SerializeField] private float _fastMaximumVelocity = 7f;
    [SerializeField] private float _fasterMaximumVelocity = 8f;
    [SerializeField] private float _fastestMaximumVelocity = 9f;

    [Header("Player Detection Data")]
    [SerializeField] private float _playerDetectionRadius = 8f;
    [SerializeField] private float _playerBigDetectionRadius = 16f;
    [SerializeField] private float _playerStuckDetectionRadius = 4f;
    [SerializeField] private LayerMask _obstacleMask = 0;
    [SerializeField] private string _playerTrailMaskName = "";
    /// <summary>
    /// Resolved from _playerTrailMaskName in Init and passed to GetBestPointFromTo only while
    /// heading toward the player.
    /// </summary>
    private int _playerTrailMask = 0;
    private float _currentPlayerDetectionRadius = 0;
    /// <summary>
    /// Point the head steers toward outside the Roaming sub-state: the last seen player position, a
    /// touch source or a wall trail.
    /// </summary>
    private Vector3 _targetTrail = default;
    private bool _onStuckPosition = false;

    [Header("State Data")]
    [SerializeField] private float _trailStateTime = 3f;
    /// <summary>
    /// Sub-state used only in the roaming stage; _stateCounter is the shared countdown for
    /// TowardsPlayer and TowardsTrail.
    /// </summary>
    private OrroState _roamingState = default;
    private float _stateCounter = 0f;
    /// <summary>
    /// With Sleeping, neither AliveTick nor AliveFixedTick does anything, so the Orro stays still.
    /// </summary>
    private OrroStageState _orroStageState = default;
    private bool _awaken = false;
    private bool _enterCave = false;
    private bool _exitCave = false;
    private bool _reachedNursery = false;
    private bool _exitNursery = false;

    [Header("Animation Data")]
    [SerializeField] private Animator _animator = null;

    /// <summary>
    /// _wayPointID selects the waypoint graph for every closest-waypoint lookup and changes with
    /// the stage.
    /// </summary>
    private AIWayPoint _currentWayPoint = null;
    private WayPointIDs _wayPointID = default;

    [Header("Chase Data")]
    [SerializeField] private Collider2D _chaseUpCollider = null;
    [SerializeField] private Collider2D _chaseDownCollider = null;

    [Header("Thresholds Data")]
    [SerializeField] private float _targetDistanceThreshold = 2f;

    [Header("MovementSound Data")]
    [SerializeField] private float _minimumMoveSoundTime = 5f;
    [SerializeField] private float _maximumMoveSoundTime = 8f;
    private float _moveSoundCounter = 0;

    //--Methods

    public override void Init(AIController aiController, Material stencilMaterial, IEnemySpawner spawner)
    {
        base.Init(aiController, stencilMaterial, spawner);

        // Registers with the AI controller before any other setup reads from it.
        _aiController.SetOrroController(this, _isEaten);
        _playerTrailMask = LayerMask.NameToLayer(_playerTrailMaskName);

        _rigidbody = _orroBody[0].GetComponent<Rigidbody2D>();
        // Must run while the segments are still in their scene layout, before any movement shifts
        // them.
        PrepareOrroBody();

        _roamingState = OrroState.Roaming;
        // Starting Sleeping keeps the Orro still until StartRoamingStage or a stage trigger
        // changes the stage.
        _orroStageState = OrroStageState.Sleeping;
        _wayPointID = WayPointIDs.Stage3;
        // A first waypoint is needed because CalculateMoveDirection dereferences _currentWayPoint
        // in the Roaming sub-state.
        _currentWayPoint = _aiController.GetClosestWayPoint(_orroBody[0].position, _wayPointID);

        _currentPlayerDetectionRadius = _playerDetectionRadius;

        // Hands this controller to the animator's event receiver.
        _animator.GetComponent<OrroAnimationEvents>().Init(this);

        // The first movement sound waits a random interval, like every later one.
        _moveSoundCounter = Random.Range(_minimumMoveSoundTime, _maximumMoveSoundTime);
    }

    /// <summary>
    /// Records each segment's x distance from the previous one, so the chain must be laid out along
    /// x in the scene. Segments at x 0, -1.5 and -3 give offsets 0, 1.5 and 1.5.
    /// </summary>
    private void PrepareOrroBody()
    {
        _bodyOffsets = new float[_orroBody.Length];

        float lastBodyX = _orroBody[0].position.x;

        for (int i = 0; i < _bodyOffsets.Length; i++)
        {
            _bodyOffsets[i] = Mathf.Abs(_orroBody[i].position.x - lastBodyX);
            lastBodyX = _orroBody[i].position.x;
        }
    }

    /// <summary>
    /// Decision step: chooses targets and speeds for the current stage; AliveFixedTick then acts on
    /// them.
    /// </summary>
    protected override void AliveTick(float deltaTime)
    {
        if (_orroStageState == OrroStageState.Roaming)
        {
            SetRoamingState(deltaTime);
        }
        else if (_orroStageState == OrroStageState.Chasing)
        {
            SetChasingState();
        }
    }

    /// <summary>
    /// Movement step, switching on the same stage as AliveTick so decisions and movement stay in
    /// one mode.
    /// </summary>
    protected override void AliveFixedTick(float fixedDeltaTime)
    {
        if (_orroStageState == OrroStageState.Roaming)
        {
            RoamingFixedTick(fixedDeltaTime);
        }
        else if (_orroStageState == OrroStageState.Chasing)
        {
            ChasingFixedTick(fixedDeltaTime);
        }
    }

    private void RoamingFixedTick(float fixedDeltaTime)
    {
        // The direction must exist before movement and rotation use it, and the body follows only
        // after the head has moved.
        CalculateMoveDirection();
        ApplyMovement(fixedDeltaTime);
        ApplyRotation();
        RepositionBody(fixedDeltaTime);
        ApplySounds(fixedDeltaTime);
    }

    private void ChasingFixedTick(float fixedDeltaTime)
    {
        // Same order as roaming, but with the chase direction and no movement sounds.
        CalculateChasingMoveDirection();
        ApplyMovement(fixedDeltaTime);
        ApplyRotation();
        RepositionBody(fixedDeltaTime);
    }

    /// <summary>
    /// Roaming sub-states. TowardsPlayer lasts at most _trailStateTime seconds of continuous
    /// detection, then falls back to TowardsTrail aimed at the last seen player position for
    /// _trailStateTime, then returns to waypoints.
    /// </summary>
    private void SetRoamingState(float deltaTime)
    {
        float distance = 0f;
        bool detectingPlayer = CheckPlayerDetectionState(out distance);

        //If the player detection state if TowardsPlayer, decrease the counter, and if it has run out, set detectingPlayer as false.
        if (_roamingState == OrroState.TowardsPlayer && detectingPlayer)
        {
            // With the default of 3, continuous detection runs the counter from 3 toward 0; after
            // 3 seconds detectingPlayer is forced false, so the state drops to TowardsTrail even
            // if the player is still visible.
            _stateCounter -= deltaTime;
            detectingPlayer = (_stateCounter > 0f);
        }

        //If it found the player, change roamingState to TowardsPlayer
        if (detectingPlayer)
        {
            // Refreshed on every detected tick, so once detection ends the trail points at the
            // last seen position.
            _targetTrail = _aiController.GetPlayerPosition();

            // The counter resets only on entering TowardsPlayer, so staying detected does not
            // extend it.
            if (_roamingState != OrroState.TowardsPlayer)
            {
                _roamingState = OrroState.TowardsPlayer;
                _stateCounter = _trailStateTime;
                SetOrroChase(true);
            }
        }
        else
        {
            //If it has not detected the player, updated roamingState as needed
            switch (_roamingState)
            {
                case OrroState.TowardsPlayer:
                    _roamingState = OrroState.TowardsTrail;
                    // The counter is set again on leaving TowardsPlayer, for the trail.
                    _stateCounter = _trailStateTime;
                    SetOrroChase(true);
                    break;

                case OrroState.TowardsTrail:
                    _stateCounter -= deltaTime;

                    // The trail ends on timeout or on arrival, and the nearest waypoint of the
                    // current graph is picked so roaming resumes from where the head is.
                    if (_stateCounter <= 0f || (_targetTrail - _orroBody[0].position).magnitude <= _targetDistanceThreshold)
                    {
                        _roamingState = OrroState.Roaming;
                        _currentWayPoint = _aiController.GetClosestWayPoint(_orroBody[0].position, _wayPointID);
                        SetOrroChase(false);
                    }
                    break;
            }
        }
    }

    private void SetChasingState()
    {
        _targetTrail = _aiController.GetPlayerPosition();

        // Speed is inverted by distance: with the defaults, a player 10 away (beyond radius 8)
        // gives 9, and a player 5 away gives 5.
        if ((_targetTrail - _orroBody[0].position).magnitude > _currentPlayerDetectionRadius)
        {
            _maximumVelocity = _fastestMaximumVelocity;
        }
        else
        {
            _maximumVelocity = _slowerMaximumVelocity;
        }
    }


    /// <summary>
    /// Check if the player is close and there is no object between them, then stores the distance in the out variable
    /// </summary>
    private bool CheckPlayerDetectionState(out float distance)
    {
        Vector3 directionVector = _aiController.GetPlayerPosition() - _orroBody[0].position;
        distance = directionVector.magnitude;

        // While stuck, the stuck radius is used instead (4 against 8 with the defaults).
        float currentDetectionRadius = (_onStuckPosition ? _playerStuckDetectionRadius : _currentPlayerDetectionRadius);

        if (distance <= currentDetectionRadius)
        {
            // The ray stops at the player, so an obstacle behind the player does not block detection.
            if (Physics2D.Raycast(_orroBody[0].position, directionVector, distance, _obstacleMask).collider == null)
            {
                return true;
            }
        }

        return false;
    }

    public void StartRoamingStage()
    {
        //Turn off the chase
        _chaseUpCollider.enabled = false;
        _chaseDownCollider.enabled = false;
        // Only the stage, radius and speed change; the roaming sub-state and current waypoint stay
        // as they were.
        _orroStageState = OrroStageState.Roaming;
        _currentPlayerDetectionRadius = _playerBigDetectionRadius;
        _maximumVelocity = _slowMaximumVelocity;
        SetOrroChase(false);
    }

    /// <summary>
    /// Event trigger to direct the Orro to stage 4, this is useful for developement skip
    /// </summary>
    public void DirectStage4Event(Transform stage4Spawn)
    {
        // Setting the earlier flags makes the skipped handlers do nothing if their triggers fire
        // later; ExitOrroCave still runs because _exitCave is false.
        _awaken = true;
        _enterCave = true;
        transform.position = stage4Spawn.position;
        transform.rotation = stage4Spawn.rotation;
        _animator.Play("Orro_Idle", 0);
        ExitOrroCave();
    }

    /// <summary>
    /// Event trigger to direct the Orro to stage 5, this is useful for developement skip
    /// </summary>
    public void DirectStage5Event()
    {
        // ReachedNursery sets the stage to Sleeping and hides the root's first child.
        _awaken = true;
        _enterCave = true;
        _exitCave = true;
        ReachedNursery();
    }

    /// <summary>
    /// Event trigger to direct the Orro to stage 6, this is useful for developement skip
    /// </summary>
    public void DirectStage6Event()
    {
        // ExitNurseryWall places the body at the stage 6 transform and resumes roaming.
        _awaken = true;
        _enterCave = true;
        _exitCave = true;
        _reachedNursery = true;
        ExitNurseryWall();
    }

    private void WakeUpOrro()
    {
        // Only the animation and chase colliders change here; the stage stays as it was.
        if (!_awaken)
        {
            _awaken = true;
            _animator.SetTrigger("WakeUp");
            _chaseUpCollider.enabled = true;
            _chaseDownCollider.enabled = true;
        }
    }

    private void EnterOrroCave()
    {
        if (!_enterCave)
        {
            _enterCave = true;

            // Switches to the chase stage on the OrroChase waypoint graph.
            _maximumVelocity = _fastMaximumVelocity;
            _orroStageState = OrroStageState.Chasing;

            Transform chaseTransform = _aiController.GetOrroChaseTransform();

            _wayPointID = WayPointIDs.OrroChase;
            _currentWayPoint = _aiController.GetClosestWayPoint(chaseTransform.position, _wayPointID);

            //Check which distance is the closest, orro movement or cutscene movement
            if ((chaseTransform.position - _currentWayPoint.transform.position).sqrMagnitude < (_orroBody[0].position - _currentWayPoint.transform.position).sqrMagnitude)
            {
                // A teleported head drags the chain along, because RepositionBody clamps each
                // segment to within its offset of the previous one.
                _orroBody[0].position = chaseTransform.position;
                _orroBody[0].rotation = chaseTransform.rotation;
            }

            _chaseUpCollider.enabled = true;
            _chaseDownCollider.enabled = true;

            // Restores the normal radius after the big radius of the roaming stage.
            _currentPlayerDetectionRadius = _playerDetectionRadius;
            SetOrroChase(true);
        }
    }

    private void ExitOrroCave()
    {
        if(!_exitCave)
        {
            _chaseUpCollider.enabled = false;
            _chaseDownCollider.enabled = false;

            _exitCave = true;
            _currentPlayerDetectionRadius = _playerDetectionRadius;
            _orroStageState = OrroStageState.Roaming;
            SetOrroChase(false);

            // Roaming continues on the Stage4 graph from the waypoint nearest the head.
            _wayPointID = WayPointIDs.Stage4;
            _currentWayPoint = _aiController.GetClosestWayPoint(_orroBody[0].position, _wayPointID);
        }
    }

    /// <summary>
    /// Counts the OrroFightWall triggers received after the cave exit; it selects the wall trail
    /// and the speed tier.
    /// </summary>
    private int orroWallCount = 0;

    private void BreakOrroWall()
    {
        // Walls are ignored until the Orro has left the cave.
        if(!_exitCave)
        {
            return;
        }

        orroWallCount++;
        
        Transform wallTrail = _aiController.GetOrroWallTrail(orroWallCount);

        // If the Orro is already heading for the player, it keeps that target, but the speed below
        // still rises. The wall trail lasts six times _trailStateTime, which is 18 seconds with
        // the default.
        if(_roamingState != OrroState.TowardsPlayer)
        {
            _targetTrail = wallTrail.position;
            _roamingState = OrroState.TowardsTrail;
            _stateCounter = _trailStateTime * 6f;
            SetOrroChase(true);
        }

        // First wall gives fast, second faster, third fastest; the fourth and later also shrink
        // the radius to 0.7 of the big one, which is 11.2 with the default of 16.
        if (orroWallCount < 2)
        {
            _maximumVelocity = _fastMaximumVelocity;
        }
        else if(orroWallCount < 3)
        {
            _maximumVelocity = _fasterMaximumVelocity;
        }
        else if(orroWallCount < 4)
        {
            _maximumVelocity = _fastestMaximumVelocity;
        }
        else
        {
            _maximumVelocity = _fastestMaximumVelocity;

            _currentPlayerDetectionRadius = _playerBigDetectionRadius * 0.7f;
        }
    }

    private void ReachedNursery()
    {
        if (!_reachedNursery)
        {
            _reachedNursery = true;
            _orroStageState = OrroStageState.Sleeping;
            // Hides the root's first child while the Sleeping stage halts movement.
            transform.GetChild(0).gameObject.SetActive(false);
        }
    }
    private void ExitNurseryWall()
    {
        if(!_exitNursery)
        {
            _exitNursery = true;

            Transform orroStage6 = _aiController.GetOrroStage6Transform();

            // All segments start on one point; RepositionBody then spreads them back out along the
            // chain at its limited speed.
            for(int i = 0; i < _orroBody.Length; i++)
            {
                _orroBody[i].position = orroStage6.position;
                _orroBody[i].rotation = orroStage6.rotation;
            }
            transform.GetChild(0).gameObject.SetActive(true);
            _animator.Play("Orro_Idle", 0);

            //Turn off the chase
            _chaseUpCollider.enabled = false;
            _chaseDownCollider.enabled = false;

            _orroStageState = OrroStageState.Roaming;
            SetOrroChase(false);

            _currentPlayerDetectionRadius = _playerBigDetectionRadius;
            _maximumVelocity = _slowMaximumVelocity;

            // Returns to the Stage3 graph used at the start.
            _wayPointID = WayPointIDs.Stage3;
            _currentWayPoint = _aiController.GetClosestWayPoint(_orroBody[0].position, _wayPointID);
        }
    }

    protected override void CalculateMoveDirection()
    {
        base.CalculateMoveDirection();

        // The default target is the trail; the Roaming sub-state replaces it with a waypoint
        // below.
        Vector3 targetMovePosition = _targetTrail;

        //On Roaming state, we should get the current waypoint pos from the closest waypoint
        if (_roamingState == OrroState.Roaming)
        {
            if ((_currentWayPoint.transform.position - _orroBody[0].position).magnitude <= _targetDistanceThreshold)
            {
                //Get closest direction to 'left', as if the target is 'right'
                AIWayPoint nextWaypoint = _currentWayPoint.GetBestNeighbourInDirection(-_orroBody[0].right);

                // At a dead end the waypoint stays the same and remains the target.
                if (nextWaypoint != null)
                {
                    _currentWayPoint = nextWaypoint;
                }
            }

            targetMovePosition = _currentWayPoint.transform.position;
        }

        // Zero except while heading toward the player.
        int mask = 0;

        if (_roamingState == OrroState.TowardsPlayer)
        {
            mask = _playerTrailMask;
        }

        Vector3 bestPoint = _aiController.GetBestPointFromTo(_orroBody[0].position, targetMovePosition, mask,
                                                            out bool success, out bool foundTarget, out Vector3 closestPoint);

        //If we cant find a valid pos, then just stop
        if (!success)
        {
            // A zeroed counter ends TowardsTrail on the next SetRoamingState and drops
            // TowardsPlayer to TowardsTrail.
            _stateCounter = 0f;
            _currentWayPoint = _aiController.GetClosestWayPoint(_orroBody[0].position, _wayPointID);
            // The graph ID is taken from the found waypoint, so _wayPointID can change here.
            _wayPointID = _currentWayPoint.wayPointID;
            _moveDirection = Vector3.zero;

            return;
        }

        _moveDirection = bestPoint - _orroBody[0].position;

        // Z is dropped so that movement stays in the 2D plane.
        _moveDirection.z = 0f;
        _moveDirection.Normalize();
    }

    private void CalculateChasingMoveDirection()
    {
        UpdateMaximumSpeed();

        //On Chasing, move on to a random neighbour once the current waypoint is reached
        if ((_currentWayPoint.transform.position - _orroBody[0].position).magnitude <= _targetDistanceThreshold)
        {
            // A null neighbour marks the end of the chase path; the ExitOrroCave trigger is raised
            // through the AI controller and the head stops steering.
            _currentWayPoint = _currentWayPoint.GetRandomNeighbour();

            if (_currentWayPoint == null)
            {
                _aiController.TriggerGameEvent(GameTriggers.ExitOrroCave);
                _moveDirection = Vector3.zero;
                return;
            }
        }

        Vector3 targetMovePosition = _currentWayPoint.transform.position;
        // The chase never uses the trail mask.
        Vector3 bestPoint = _aiController.GetBestPointFromTo(_orroBody[0].position, targetMovePosition, 0, 
                                                                out bool success, out bool foundTarget, 
                                                                out Vector3 closestPoint);

        if (!success)
        {
            Debug.LogError("WHAT");
            _moveDirection = Vector3.zero;
            return;
        }

        _moveDirection = bestPoint - _orroBody[0].position;

        _moveDirection.z = 0f;
        _moveDirection.Normalize();
    }

    protected override void ApplyMovement(float deltaTime)
    {
        //Calculate velocity
        Vector2 velocity = _moveDirection * _acceleration;

        //Apply velocity
        _rigidbody.velocity += velocity * deltaTime;
        // Each step adds acceleration × dt along the direction (10 × 0.02 = 0.2 per step), then
        // clamps to the current maximum. A zero direction adds nothing but leaves the existing
        // velocity in place.
        _rigidbody.velocity = Vector3.ClampMagnitude(_rigidbody.velocity, _currentMaximumMoveSpeed);
    }

    protected override void ApplyRotation()
    {
        // A zero direction keeps the last heading instead of snapping to angle 0.
        if (_moveDirection == Vector3.zero)
        {
            return;
        }

        Vector2 direction = -_moveDirection;
        float rotationZ = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

        Quaternion quat = Quaternion.Euler(0, 0, rotationZ);
        // _rotationLerpSpeed is a fixed fraction per call and is not scaled by time.
        _orroBody[0].rotation = Quaternion.Slerp(_orroBody[0].rotation, quat, _rotationLerpSpeed);
    }

    private void RepositionBody(float deltaTime)
    {
        //The first body is updated by its movement and rotation, so we should start on the second body

        Quaternion quat = default;
        float rotationZ = 0f;

        for (int i = 1; i < _orroBody.Length; i++)
        {
            float offset = _bodyOffsets[i];

            Vector3 offsetDir = _orroBody[i - 1].right;
            Vector3 offsetBodyPosition = _orroBody[i - 1].position + (offsetDir * offset);
            // The target sits the offset along the previous segment's right axis, which points
            // back from the direction of travel; the segment moves toward it by at most half the
            // acceleration × dt, and the result is made relative to the previous segment.
            offsetBodyPosition = Vector3.MoveTowards(_orroBody[i].position, offsetBodyPosition, _acceleration * 0.5f * deltaTime) - _orroBody[i - 1].position;

            // ClampMagnitude needs a non-negative limit, which the offsets are.
            _orroBody[i].position = _orroBody[i - 1].position + Vector3.ClampMagnitude(offsetBodyPosition, offset);

            offsetBodyPosition.Normalize();
            // The angle comes from the previous segment toward this one, so each segment's right
            // axis points away from its predecessor, matching the head.
            rotationZ = Mathf.Atan2(offsetBodyPosition.y, offsetBodyPosition.x) * Mathf.Rad2Deg;

            //Apply rotation
            quat = Quaternion.Euler(0, 0, rotationZ);
            _orroBody[i].rotation = Quaternion.Slerp(_orroBody[i].rotation, quat, 0.1f);
        }
    }

    public void TriggerEvent(GameTriggers eventTrigger)
    {
        // Triggers not listed here are ignored.
        switch (eventTrigger)
        {
            case GameTriggers.OrroWall:
                WakeUpOrro();
                break;
            case GameTriggers.EnterOrroCave:
                EnterOrroCave();
                break;
            case GameTriggers.ExitOrroCave:
                ExitOrroCave();
                break;
            case GameTriggers.OrroFightWall:
                BreakOrroWall();
                break;
            case GameTriggers.ReachedNursery:
                ReachedNursery();
                break;
            case GameTriggers.ExitNurseryWall:
                ExitNurseryWall();
                break;
        }
    }

    protected override void GotTouched(Vector3 touchSource)
    {
        // Touches redirect only plain roaming, to the touch point for twice _trailStateTime; an
        // active player or trail target is kept.
        if (_roamingState == OrroState.Roaming)
        {
            _targetTrail = touchSource;
            _roamingState = OrroState.TowardsTrail;
            _stateCounter = _trailStateTime * 2f;
            SetOrroChase(true);
        }
    }

    protected override void OrroStuck(bool isStuck)
    {
        _onStuckPosition = isStuck;
    }

    private void SetOrroChase(bool isChasing)
    {
        // Keeps the chase animation and chase audio in step.
        _animator.SetBool("Chasing", isChasing);
        _aiController.UpdateOrroChaseAudio(isChasing);
    }

    protected override void DeadFixedTick(float fixedDeltaTime)
    {
        // Only the Eaten death state pulls the body in.
        if (_deathState != EnemyDeathState.Eaten)
        {
            return;
        }

        //If the entityToFeed died before we start feeding, then burst the enemy
        if (_entityToFeed == null || _entityToFeed.Equals(null))
        {
            BurstEnemy();
            return;
        }

        // The pull speeds up each step by _eatenAcceleration × dt.
        _eatenSpeed += _eatenAcceleration * fixedDeltaTime;

        // Stays true only if every remaining segment reaches the target on this step.
        bool finish = true;

        Vector3 moveTargetPosition = _entityToFeed.GetHunterPosition();

        Vector3 lastPosition = moveTargetPosition;

        for (int i = 0; i < _orroBody.Length; i++)
        {
            // Segments destroyed on earlier steps compare equal to null and are skipped.
            if (_orroBody[i] == null)
            {
                lastPosition = moveTargetPosition;
                continue;
            }

            // Every segment moves toward the same point at the same speed.
            _orroBody[i].transform.position = Vector3.MoveTowards(_orroBody[i].transform.position, moveTargetPosition, fixedDeltaTime * _eatenSpeed);

            //Rotate towards last bodypart

            Vector3 rot = lastPosition - _orroBody[i].transform.position;

            if (i == 0)
            {
                rot = -rot;
            }
            float rotationZ = Mathf.Atan2(-rot.y, -rot.x) * Mathf.Rad2Deg;

            Quaternion quat = Quaternion.Euler(0, 0, rotationZ);
            _orroBody[i].rotation = Quaternion.Slerp(_orroBody[i].rotation, quat, 0.1f);

            // MoveTowards returns the target exactly once it is within one step, so this test
            // marks arrival.
            if (moveTargetPosition == _orroBody[i].transform.position)
            {
                PlayFeedAudio(_orroBody[i].position);

                //Play particles
                Instantiate(_orroChunks, _orroBody[i].position, _orroBody[i].rotation);

                // The destroyed slot reads as null on later steps.
                Destroy(_orroBody[i].gameObject);

            }
            else
            {
                finish = false;
                lastPosition = _orroBody[i].transform.position;
            }
        }

        if (finish)
        {
            BurstEnemy();
        }
    }

    private void ApplySounds(float deltaTime)
    {
        _moveSoundCounter -= deltaTime;

        if(_moveSoundCounter <= 0f)
        {
            // The int overload of Random.Range excludes the upper bound, so any segment index can
            // come up.
            int random = Random.Range(0, _orroBody.Length);

            _aiController.PlaySFX3D(SFXTypes.Orro, SFXActions.Move, _orroBody[random].position);

            _moveSoundCounter = Random.Range(_minimumMoveSoundTime, _maximumMoveSoundTime);
        }
    }

    public void PlayWakeUpAudio()
    {
        _aiController.PlaySFX3D(SFXTypes.Orro, SFXActions.WakeUp, _orroBody[0].position);
    }

    public void PlayOpenMouthAudio()
    {
        _aiController.PlaySFX3D(SFXTypes.Orro, SFXActions.StartAttack, _orroBody[0].position);
    }

    public void PlayChompAudio()
    {
        // Chomps sound only while alive.
        if(_deathState != EnemyDeathState.Alive)
        {
            return;
        }

        _aiController.PlaySFX3D(SFXTypes.Orro, SFXActions.Attack, _orroBody[0].position);
    }

    #region Debug

    private void OnDrawGizmos()
    {
        if (_deathState != EnemyDeathState.Alive)
        {
            return;
        }

        if(_orroBody == null || _orroBody.Length < 1)
        {
            return;
        }

        Transform head = _orroBody[0];

        // Before Init the current radius is still 0, so the gizmo falls back to the normal radius.
        float radius = (_onStuckPosition ? _playerStuckDetectionRadius : (_currentPlayerDetectionRadius == 0 ? _playerDetectionRadius : _currentPlayerDetectionRadius));

        Gizmos.DrawWireSphere(head.position, radius);
    }

    #endregion
}
