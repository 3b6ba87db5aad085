/*
 * Runs a segmented creature whose head carries the Rigidbody2D and whose middle and tail parts are
 * built at runtime and dragged along behind it. AliveTick picks a state each frame (Basic waypoint
 * patrol, Player chase or flee, OnTrail investigation, Attacking), and AliveFixedTick steers the
 * head and repositions the chain from that state. An attack runs through Prepare, Open, Attack and
 * Munched; the lunge starts only when the public Attack is called, and the public FinishAttack
 * returns the creature to Basic. When eaten, DeadFixedTick pulls every part into the hunter and
 * bursts the creature once all are swallowed.
 */
using UnityEngine;

public class VobbleController : EnemyController
{
    #region Variables

    [Header("Vobble Flee Data")]
    [SerializeField] private float _vobbleFleeMultiplier = 2;
    /// <summary>
    /// 1 normally; set to _vobbleFleeMultiplier while fleeing, where it scales both the player
    /// detection radius and the speed cap.
    /// </summary>
    private float _fleeMultiplier = 1;
    private float _fleeSideDirection;
    [SerializeField] private int _minimumMiddleBodyNumber = 1;
    [SerializeField] private int _maximumMiddleBodyNumber = 3;

    [Header("Vobble Body Data")]
    [SerializeField] private Transform _vobbleSprite; // Root of the head
    private Transform[] _vobbleBody; // Containing each body part, starting from the head
    private SpriteRenderer[] _vobbleRenderer; // Containing each body part, starting from the head
    /// <summary>
    /// One entry per non-head part: 0 or 1 for a middle part and 2 for the tail, used to index
    /// VOBBLEOFFSETBODY and to pick the sprite.
    /// </summary>
    private int[] _vobbleBodyIndex;

    [Header("Gibs")]
    [SerializeField] private ParticleSystem _vobbleGibs;

    [Header("Attack Data")]
    [SerializeField] private int _attackForce = 15;
    [SerializeField] private float _aimingTime = 1f;
    [SerializeField] private float _attackTime = 2f;
    private float _attackCounter;

    [Header("Player Detection Data")]
    [SerializeField] private float _playerDetectionRadius = 6f;
    [SerializeField] private float _playerAttackRadius = 4f;
    [SerializeField] private float _playerMunchRadius = 2;
    [SerializeField] private LayerMask _playerSeenMask;

    [Header("Revealed Detection Data")]
    [SerializeField] private float _revealedDetectionRadius = 15f;

    [Header("Thresholds Data")]
    [SerializeField] private float _wayPointDistanceThreshold = 5;
    [SerializeField] private float _targetTrailDistanceThreshold = 2;

    private bool _inCombat;
    private bool InCombat
    {
        get => _inCombat;
        // The setter reports to the AI controller only when the value actually changes, so setting
        // the same value again sends nothing.
        set
        {
            if (_inCombat != value)
                _aiController.UpdateVobbleCombat(value);

            _inCombat = value;
        }
    }

    [Header("Animation Data")]
    [SerializeField] private Animator _animator;

    private AIWayPoint _currentWayPoint;
    private Variables.WayPointIDs _wayPointID;

    private Vector3 _vobbleTargetTrail; // Either last point where sound was heard or last player position
    private Variables.VobbleState _state;
    private Variables.VobbleAttackState _attackState;

    #endregion Variables

    #region PublicMethods

    /// <summary>
    /// Takes effect only if called before Init, which reads both values in SetBodyParts.
    /// </summary>
    public void SetBodySize(int minSize, int maxSize)
    {
        _minimumMiddleBodyNumber = minSize;
        _maximumMiddleBodyNumber = maxSize;
    }

    #endregion PublicMethods

    #region ParentMethods

    public override void Init(AIController aiController, Material stencilMaterial, IEnemySpawner spawner)
    {
        _aiController = aiController;
        _enemySpawner = spawner;
        
        _state = Variables.VobbleState.Basic;

        // Builds _vobbleBody first, since the rigidbody and the closest-waypoint lookup below use
        // the head at index 0.
        SetBodyParts();
        _rigidbody = _vobbleBody[0].GetComponent<Rigidbody2D>();

        SetUpMaterials(stencilMaterial);
        SetUpCollisions();

        _currentWayPoint = _aiController.GetClosestWayPoint(_vobbleBody[0].position);
        _wayPointID = _currentWayPoint.wayPointID;

        _animator.GetComponent<VobbleAnimationEvents>().Init(this);

        SetMaximumSpeed(_maximumVelocity);

        _fleeSideDirection = UnityEngine.Random.Range(0, 2) > 0 ? 1 : -1;
    }

    private void SetBodyParts()
    {
        // The int Random.Range excludes its upper bound, hence the +1; e.g. min 1 and max 3 give 1
        // to 3 middle parts and 3 to 5 parts in total.
        int bodyPartsNumber = UnityEngine.Random.Range(_minimumMiddleBodyNumber, _maximumMiddleBodyNumber + 1) + 2; // Additional 2 for head and tail

        _vobbleBody = new Transform[bodyPartsNumber];
        _vobbleRenderer = new SpriteRenderer[bodyPartsNumber];
        _vobbleBodyIndex = new int[bodyPartsNumber - 1];

        float bodyPosition = Variables.EnemyVariables.VOBBLEHEADXOFFSET;
        _vobbleBody[0] = _vobbleSprite.GetChild(0);
        _vobbleRenderer[0] = _vobbleBody[0].GetComponent<SpriteRenderer>();

        Transform bodyPart;
        SpriteRenderer bodyRenderer;
        BoxCollider2D bodyCollider;
        int vobbleLayer = LayerMask.NameToLayer("VobbleBody");

        for (int i = 1; i < bodyPartsNumber; i++)
        {
            // For each body part.
            bodyPart = new GameObject("VobbleBody" + i).transform;

            // The last part is always the tail (index 2); a middle part gets index 1 when the
            // random value falls below VOBBLEBODY2PERCENTAGE, otherwise 0.
            int bodyIndex = 2;
            if (i != bodyPartsNumber - 1)
            {
                bodyIndex = UnityEngine.Random.Range(0f, 1f) >= Variables.EnemyVariables.VOBBLEBODY2PERCENTAGE ? 0 : 1;
            }
            _vobbleBodyIndex[i - 1] = bodyIndex;

            bodyPart.SetParent(_vobbleSprite);
            // Offsets accumulate, so each part starts one spacing further along the sprite root's
            // x axis than the part before it, after the head offset.
            bodyPosition += Variables.EnemyVariables.VOBBLEOFFSETBODY[bodyIndex];
            bodyPart.localPosition = new Vector3(bodyPosition, 0, 0);

            _vobbleBody[i] = bodyPart;

            // Set up renderer
            bodyRenderer = bodyPart.gameObject.AddComponent<SpriteRenderer>();
            bodyRenderer.sprite = _aiController.GetVobbleBodySprite(bodyIndex);
            bodyRenderer.sortingLayerName = "Vobble";
            // Negative orders draw each part behind the one before it.
            bodyRenderer.sortingOrder = -i;

            if (i == bodyPartsNumber - 1) bodyRenderer.flipX = true;

            _vobbleRenderer[i] = bodyRenderer;

            // Set up gameObject's layer
            bodyPart.gameObject.layer = vobbleLayer;

            // Set up physics
            Rigidbody2D bodyRB = bodyPart.gameObject.AddComponent<Rigidbody2D>();

            bodyRB.gravityScale = 0;
            bodyRB.drag = 1;
            bodyRB.angularDrag = 1;
            bodyRB.mass = 5;

            // Each part gets a solid collider for physics and a second, trigger collider below;
            // the tail's colliders are wider than tall, the middle parts' are square and tall.
            bodyCollider = bodyPart.gameObject.AddComponent<BoxCollider2D>();

            if (i == bodyPartsNumber - 1)
                bodyCollider.size = new Vector2(1.5f, 0.5f);
            else
                bodyCollider.size = new Vector2(1, 1);

            bodyCollider = bodyPart.gameObject.AddComponent<BoxCollider2D>();
            bodyCollider.isTrigger = true;
            if (i == bodyPartsNumber - 1)
            {
                bodyCollider.size = new Vector2(1.5f, 1f);
            }
            else
            {
                bodyCollider.size = new Vector2(1f, 1.5f);
            }

            bodyPart.gameObject.AddComponent<CollisionController>();
            bodyPart.gameObject.AddComponent<FeedCollisionAction>();
            bodyPart.gameObject.AddComponent<GotTouchedCollisionAction>();
        }
    }

    protected override void AliveTick(float deltaTime)
    {
        // While attacking, only the attack phases advance; the normal state machine resumes after
        // FinishAttack sets Basic.
        if (_state != Variables.VobbleState.Attacking)
        {
            SetVobbleState();
        }
        else
        {
            SetAttackState(deltaTime);
        }
    }

    protected override void AliveFixedTick(float fixedDeltaTime)
    {
        if (_state != Variables.VobbleState.Attacking)
        {
            CalculateMoveDirection();
            ApplyMovement(fixedDeltaTime);
            ApplyRotation();

            RepositionBody(fixedDeltaTime);
        }
        else
        {
            ApplyAttackRotationAndMovement(fixedDeltaTime);

            RepositionBody(fixedDeltaTime);
        }

        // Runs in every alive fixed tick, so the sprites stay upright whichever way the chain has
        // turned.
        FlipBody();
    }

    void FlipBody()
    {
        for (int i = 0; i < _vobbleBody.Length; i++)
        {
            float zRotation = _vobbleBody[i].rotation.eulerAngles.z;
            // eulerAngles.z lies in [0, 360), so angles strictly between 90 and 270 mean the
            // part's x axis points into the left half-plane, and the sprite is mirrored
            // vertically.
            _vobbleRenderer[i].flipY = zRotation < 270 && zRotation > 90;
        }
    }

    protected override void DeadFixedTick(float fixedDeltaTime)
    {
        if (_deathState != Variables.EnemyDeathState.Eaten) return; // No dead state, burst the monster from existance

        // Equals(null) also catches a feeder Unity object that was destroyed; without a feeder the
        // creature bursts at once.
        if (_entityToFeed == null || _entityToFeed.Equals(null))
        {
            BurstEnemy();
            return;
        }

        // Speed grows every fixed tick, so the parts are pulled in ever faster.
        _eatenSpeed += _eatenAcceleration * fixedDeltaTime;

        bool finishEating = true;
        Vector3 feedPosition = _entityToFeed.GetHunterPosition();
        Vector3 nextTargetPosition = feedPosition;

        for (int i = 0; i < _vobbleBody.Length; i++)
        {
            // Parts destroyed after being swallowed read as null once the destruction has taken
            // effect; the next living part then aims at the feed position again.
            if (_vobbleBody[i] == null)
            {
                nextTargetPosition = feedPosition;
                continue;
            }
            _vobbleBody[i].transform.position = Vector3.MoveTowards(_vobbleBody[i].transform.position, feedPosition, fixedDeltaTime * _eatenSpeed);
            Vector3 direction = nextTargetPosition - _vobbleBody[i].transform.position;

            if(i == 0)
            {
                // For the other parts the negated vector in the angle below turns their x axis
                // away from the part ahead; reversing it here turns the head's x axis toward the
                // feed position.
                direction = -direction;
            }

            float angle = Mathf.Atan2(-direction.y, -direction.x) * Mathf.Rad2Deg;
            Quaternion rotation = Quaternion.Euler(0f, 0f, angle);
            _vobbleBody[i].rotation = Quaternion.Slerp(_vobbleBody[i].rotation, rotation, 0.1f);

            // MoveTowards lands exactly on the target once it is within one step, so this equality
            // marks the part as swallowed; it is then gibbed and destroyed.
            if (feedPosition == _vobbleBody[i].transform.position)
            {
                PlayFeedAudio(_vobbleBody[i].position);

                // Spawn Gib.
                Instantiate(_vobbleGibs, _vobbleBody[i].position, _vobbleBody[i].rotation);
                Destroy(_vobbleBody[i].gameObject);

                continue;
            }

            finishEating = false;
            nextTargetPosition = _vobbleBody[i].transform.position;
        }

        // True only when no living part was left short of the feed position on this tick.
        if (finishEating) BurstEnemy();
    }

    protected override void BurstEnemy()
    {
        // Leaves combat through the setter so the AI controller is notified before the base burst.
        InCombat = false;
        base.BurstEnemy();
    }

    private void SetVobbleState()
    {
        if (CheckPlayerDetectionState(out float playerEnemyDistance))
        {
            _vobbleTargetTrail = _aiController.GetPlayerPosition();

            if(_state != Variables.VobbleState.Attacking)
            {
                // Attacking is allowed only while _feedSinceState is above the AI controller's
                // current stage state.
                bool canAttackPlayer = _feedSinceState > _aiController.GetStageState();
                if (playerEnemyDistance <= _playerAttackRadius && _state != Variables.VobbleState.Attacking && canAttackPlayer)
                {
                    StartAttack();
                    return;
                }

                _state = Variables.VobbleState.Player;
                // InCombat tracks whether this is a chase rather than a flight.
                InCombat = canAttackPlayer;
            }
            return;
        }

        switch (_state)
        {
            case Variables.VobbleState.Basic:
                // A revealed target puts the patrolling creature on a trail only when it is within
                // _revealedDetectionRadius of the head.
                if (_aiController.ExistsRevealedTarget())
                {
                    Vector3 revealedPosition = _aiController.GetRevealedPosition();

                    if ((revealedPosition - _vobbleBody[0].position).magnitude <= _revealedDetectionRadius)
                    {
                        _vobbleTargetTrail = revealedPosition;
                        _state = Variables.VobbleState.OnTrail;
                    }
                }

                break;
            case Variables.VobbleState.Player:
                // Last time the enemy saw the player no longer exists. Means player reached a new state that doesn't support this enemy
                if (_feedSinceState <= _aiController.GetStageState())
                {
                    _state = Variables.VobbleState.Basic;
                    // Picks the next waypoint in the direction away from the player, passing the
                    // current waypoint ID.
                    _currentWayPoint = _aiController.GetClosestInDirection(_vobbleBody[0].position, -_aiController.GetPlayerDirection(_vobbleBody[0]), _wayPointID);
                    InCombat = false;
                }
                else
                {
                    // Player out of range but still attackable: follow the trail left at the
                    // player's last detected position.
                    _state = Variables.VobbleState.OnTrail;
                }

                break;
            case Variables.VobbleState.OnTrail:
                if ((_vobbleTargetTrail - _vobbleBody[0].position).magnitude <= _targetTrailDistanceThreshold)
                {
                    // Reached maximum investigation distance
                    _state = Variables.VobbleState.Basic;
                    // The head faces along -right (ApplyRotation points right away from the move
                    // direction), so the patrol continues in the current heading.
                    _currentWayPoint = _aiController.GetClosestInDirection(_vobbleBody[0].position, -_vobbleBody[0].right, _wayPointID);
                    InCombat = false;
                }
                break;
        }
    }

    private bool CheckPlayerDetectionState(out float distance)
    {
        Vector3 playerPosition = _aiController.GetPlayerPosition();
        Vector3 enemyPlayerPosition = playerPosition - _vobbleBody[0].position;

        distance = enemyPlayerPosition.magnitude;

        // With the defaults, a radius of 6 and a flee multiplier of 2 let a fleeing creature keep
        // sensing the player out to 12, so it stays in the Player state and keeps running until
        // well clear.
        bool playerIsClose = distance <= (_playerDetectionRadius * _fleeMultiplier);

        return playerIsClose;
    }

    private void SetAttackState(float deltaTime)
    {
        float playerEnemyDistance;
        bool playerIsCloseOrSeen = CheckPlayerDetectionState(out playerEnemyDistance);

        if (playerIsCloseOrSeen)
        {
            _vobbleTargetTrail = _aiController.GetPlayerPosition();
        }

        if (_attackState == Variables.VobbleAttackState.Prepare)
        {
            // Prepare lasts _aimingTime while the head aims; Open has no timer here and holds
            // until Attack is called.
            _attackCounter += deltaTime;
            if (_attackCounter >= _aimingTime)
            {
                OpenMouth();
            }
        }
        else if (_attackState == Variables.VobbleAttackState.Attack)
        {
            _attackCounter += deltaTime;
            // After the lunge, the bite comes when _attackTime has passed since Attack reset the
            // counter or the player is within _playerMunchRadius; Munched then holds until
            // FinishAttack.
            if (_attackCounter >= _attackTime || playerEnemyDistance <= _playerMunchRadius)
            {
                Munch();
            }
        }
    }

    private void ApplyAttackRotationAndMovement(float deltaTime)
    {
        // Aiming happens only before the lunge; during Attack and Munched the head keeps its
        // heading.
        if (_attackState != Variables.VobbleAttackState.Prepare && _attackState != Variables.VobbleAttackState.Open) return;

        // Pointing right away from the target makes the head's -right, its forward, face the
        // target, which is the direction Attack pushes.
        Vector3 direction = (_vobbleBody[0].position - _vobbleTargetTrail).normalized;

        _vobbleBody[0].right = Vector3.Lerp(_vobbleBody[0].right, direction, _rotationLerpSpeed);
    }

    private void StartAttack()
    {
        _state = Variables.VobbleState.Attacking;
        _attackState = Variables.VobbleAttackState.Prepare;
        _animator.SetTrigger("StartAttack");
        _aiController.PlaySFX3D(Variables.SFXTypes.Vobble, Variables.SFXActions.StartAttack, _vobbleBody[0].position);
        _attackCounter = 0f;
        InCombat = true;
    }

    private void OpenMouth()
    {
        _attackState = Variables.VobbleAttackState.Open;
        _animator.SetTrigger("OpenMouth");
    }

    public void Attack()
    {
        if (_deathState != Variables.EnemyDeathState.Alive) return;

        _attackState = Variables.VobbleAttackState.Attack;

        _aiController.PlaySFX3D(Variables.SFXTypes.Vobble, Variables.SFXActions.Attack, _vobbleBody[0].position);
        // The impulse is scaled by mass, so the head's velocity changes by _attackForce along its
        // forward (-right) direction.
        _rigidbody.AddForce(-_vobbleBody[0].right * _attackForce * _rigidbody.mass, ForceMode2D.Impulse);
        _attackCounter = 0f;
    }

    private void Munch()
    {
        _attackState = Variables.VobbleAttackState.Munched;
        _animator.SetTrigger("Munch");
        _aiController.PlaySFX3D(Variables.SFXTypes.Vobble, Variables.SFXActions.EndAttack, _vobbleBody[0].position);
    }

    public void FinishAttack()
    {
        _state = Variables.VobbleState.Basic;
        InCombat = false;
    }

    protected override void CalculateMoveDirection()
    {
        base.CalculateMoveDirection();

        // Reset every fixed tick; only the flee branch below raises it.
        _fleeMultiplier = 1f;

        Vector3 bestPoint;
        Vector3 targetPosition = _vobbleTargetTrail;

        // In the Player state but no longer able to attack: run from the player along the escape
        // direction, with the detection radius and the speed cap raised by _vobbleFleeMultiplier.
        if (_state == Variables.VobbleState.Player && _feedSinceState <= _aiController.GetStageState())
        {
            _moveDirection = _aiController.GetEscapeDirection(_vobbleBody[0].position, -_aiController.GetPlayerDirection(_vobbleBody[0]), ref _fleeSideDirection);
            _fleeMultiplier = _vobbleFleeMultiplier;
            return;
        }

        if (_state == Variables.VobbleState.Basic)
        {
            // Within _wayPointDistanceThreshold of the current waypoint, advance to the neighbour
            // that best matches the head's forward; with none, keep the current one.
            if ((_currentWayPoint.transform.position - _vobbleBody[0].position).magnitude <= _wayPointDistanceThreshold)
            {
                AIWayPoint nextWayPoint = _currentWayPoint.GetBestNeighbourInDirection(-_vobbleBody[0].right);
                if (nextWayPoint != null) _currentWayPoint = nextWayPoint;
            }
            targetPosition = _currentWayPoint.transform.position;
        }

        bestPoint = _aiController.GetBestPointFromTo(_vobbleBody[0].position, targetPosition, 0, out bool foundPoint, out bool foundTarget, out Vector3 closestPoint);

        // Unless the path reached the target, the trail moves to the closest point it did reach.
        if (!foundTarget)
            _vobbleTargetTrail = closestPoint;

        // No usable point: reselect a waypoint through GetClosestWayPointWithoutID, adopt its ID
        // and stand still for this tick.
        if (!foundPoint)
        {
            _currentWayPoint = _aiController.GetClosestWayPointWithoutID(_vobbleBody[0].position, _wayPointID);
            _wayPointID = _currentWayPoint.wayPointID;
            _moveDirection = Vector3.zero;
            return;
        }

        _moveDirection = bestPoint - _vobbleBody[0].position;

        _moveDirection.z = 0;
        _moveDirection.Normalize();
    }

    protected override void ApplyMovement(float deltaTime)
    {
        Vector2 acceleration = _moveDirection * _acceleration;

        // Acceleration is added every fixed tick and the speed is capped at the current maximum
        // times the flee multiplier; e.g. a cap of 5 becomes 10 while fleeing with the default
        // multiplier of 2.
        _rigidbody.velocity += acceleration * deltaTime;
        _rigidbody.velocity = Vector3.ClampMagnitude(_rigidbody.velocity, _currentMaximumMoveSpeed * _fleeMultiplier);
    }

    protected override void ApplyRotation()
    {
        // Without a direction, the head keeps its last heading.
        if (_moveDirection == Vector3.zero) return;

        // Lerping right toward -moveDirection turns the head's forward, -right, toward the way it
        // is moving.
        _vobbleBody[0].right = Vector3.Lerp(_vobbleBody[0].right, -_moveDirection, _rotationLerpSpeed);
    }

    private void RepositionBody(float deltaTime)
    {
        // The first gap includes the head offset plus the first part's spacing; bodyPosition is
        // zeroed after each part, so later gaps are just that part's spacing, matching the layout
        // built in SetBodyParts.
        float bodyPosition = Variables.EnemyVariables.VOBBLEHEADXOFFSET;
        for (int i = 1; i < _vobbleBody.Length; i++)
        {
            bodyPosition += Variables.EnemyVariables.VOBBLEOFFSETBODY[_vobbleBodyIndex[i-1]];
            Vector3 directionToTarget = _vobbleBody[i - 1].right;
            // The target spot lies along the previous part's right, which is behind it since its
            // forward is -right.
            Vector3 expectedPosition = _vobbleBody[i - 1].position + (directionToTarget * bodyPosition);

            // Moves toward that spot at half the acceleration per second, then turns the result
            // into an offset from the previous part.
            expectedPosition = Vector3.MoveTowards(_vobbleBody[i].position, expectedPosition, _acceleration * .5f * deltaTime) - _vobbleBody[i - 1].position;

            // Clamping keeps each part no farther than its spacing from the part ahead, so the
            // chain can bunch up but never stretch.
            _vobbleBody[i].position = _vobbleBody[i - 1].position + Vector3.ClampMagnitude(expectedPosition, bodyPosition);
            bodyPosition = 0;

            expectedPosition.Normalize();
            float angle = Mathf.Atan2(expectedPosition.y, expectedPosition.x) * Mathf.Rad2Deg;
            Quaternion rotation = Quaternion.Euler(0f, 0f, angle);
            // Turns the part's right along the offset from the part ahead, smoothed by a 0.1 slerp
            // each fixed tick.
            _vobbleBody[i].rotation = Quaternion.Slerp(_vobbleBody[i].rotation, rotation, 0.1f);

        }
    }

    protected override void GumpCollision()
    {
        // Does nothing upon Gump's collision
    }

    protected override void GotTouched(Vector3 touchSource)
    {
        // The trail always moves to the touch, but only a patrolling creature switches to
        // investigating it; in the Player state SetVobbleState overwrites the trail while the
        // player stays detected.
        _vobbleTargetTrail = touchSource;

        if (_state == Variables.VobbleState.Basic)
            _state = Variables.VobbleState.OnTrail;
    }
    #endregion ParentMethods

    #region Gizmos
    private void OnDrawGizmos()
    {
        if(_deathState != Variables.EnemyDeathState.Alive) return;

        // Before SetBodyParts has run, for example in the editor, the head is taken directly from
        // the sprite root.
        Transform head = _vobbleBody == null || _vobbleBody.Length < 1 ? _vobbleSprite.GetChild(0) : _vobbleBody[0];

        Gizmos.DrawWireSphere(head.position, _playerDetectionRadius * _fleeMultiplier);
        Gizmos.DrawWireSphere(head.position, _playerAttackRadius);
        Gizmos.DrawWireSphere(head.position, _playerMunchRadius);

        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(head.position, _revealedDetectionRadius);
    }
    #endregion Gizmos
}
