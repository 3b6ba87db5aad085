/*
 * Builds a segmented creature at runtime and moves it through a single physics body at its tail
 * end, the IK target, which a FABRIK chain drags every bone toward. Init creates the body and the
 * solver, in that order. Each frame a small state machine switches between Basic, Player, Attached
 * and Grogui, based on the player's distance from the head. Each fixed step steers the target
 * toward or away from the player and applies pull forces that keep it near the head. Grabbing
 * something fixes it to the target by a joint whose break force is set only after a delay. When
 * eaten, the segments are dragged to the hunter one by one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Experimental.U2D.IK;

public class SlitherSuckerController : EnemyController
{
    [Header("LayerData")]
    [SerializeField]
    private string _layerOrderName = "SlitherSucker";

    [SerializeField]
    private int _layerOrderStart;

    [SerializeField]
    private int _minimumMiddleBodyNumber = 5;

    [SerializeField]
    private int _maximumMiddleBodyNumber = 10;

    [Header("Gibs")]
    [SerializeField]
    private ParticleSystem _slitherGibs;

    [Header("Slither Sucker Body Data")]
    [SerializeField]
    private Transform _targetPosition;

    [SerializeField]
    private Transform _slitherSuckerSprite;

    [SerializeField]
    private bool _useBodyAsTail;

    /// <summary>
    /// Ordered from the head (index 0, child 0 of the sprite) through the generated bones to the
    /// tail (child 1 of the sprite); each entry is parented to the one before.
    /// </summary>
    private Transform[] _slitherSuckerBody;

    private FabrikSolver2D _slitherSuckerSolver;

    private Transform _slitherSuckerCenter;

    /// <summary>
    /// Rest distance from the head to the tail's end, measured once after the body is built; every
    /// range check and gizmo radius is a multiple of it.
    /// </summary>
    private float _targetRangeLimit;

    [Header("Center Pull Force Data")]
    [SerializeField]
    private float _minimumRadiusPercentage = 0.65f;

    [SerializeField]
    private float _maximumRadiusPercentage = 0.95f;

    [SerializeField]
    private float _minimumPullForce = 5f;

    [SerializeField]
    private float _maximumPullForce = 30f;

    /// <summary>
    /// Upper cap on the dot product in CenterPullForce; being negative, it makes that correction
    /// push at least one unit of velocity toward the head.
    /// </summary>
    private float _minimumStoppingForce = -1f;

    [Header("Player Attach Data")]
    [SerializeField]
    private float _playerExtraRangePercentage = 1.5f;

    [SerializeField]
    private float _playerBreakForce = 20f;

    [SerializeField]
    private float _attachCooldownTime = 1f;

    [SerializeField]
    private float _attachBreakForceTime = .25f;

    private FixedJoint2D _attachedJoint;
    /// <summary>
    /// Set when something is grabbed; cleared once the joint is gone or the enemy is destroyed.
    /// </summary>
    private IAttachable _attachedEntity;

    private WaitForSeconds _attachCooldownDelay;
    private WaitForSeconds _attachBreakForceDelay;

    [Header("Animation Data")]
    [SerializeField]
    private Animator _animator;

    private Variables.SlitherSuckerState _state;

    /// <summary>
    /// Only affects bodies built afterwards, because SetBodyParts reads these bounds once, during
    /// Init.
    /// </summary>
    public void SetBodySize(int minSize, int maxSize)
    {
        _minimumMiddleBodyNumber = minSize;
        _maximumMiddleBodyNumber = maxSize;
    }
    
    /// <summary>
    /// Does not call the base Init; it assigns the controller, spawner and rigidbody itself, and
    /// replaces the passed stencil material with the controller's. SetBodyParts must run before
    /// SetIK, which reads the built array and its length.
    /// </summary>
    public override void Init(AIController aiController, Material stencilMaterial, IEnemySpawner spawner)
    {
        _aiController = aiController;
        stencilMaterial = _aiController.GetStencilMaterial(false);
        _rigidbody = _targetPosition.GetComponent<Rigidbody2D>();
        _enemySpawner = spawner;

        SetUpCollisions();
        ChangeState(Variables.SlitherSuckerState.Basic);
        SetBodyParts();
        SetIK();
        SetUpMaterials(stencilMaterial);

        _attachCooldownDelay = new WaitForSeconds(_attachCooldownTime);
        _attachBreakForceDelay = new WaitForSeconds(_attachBreakForceTime);

        SetMaximumSpeed(_maximumVelocity);
    }

    private void SetBodyParts()
    {
        // Random.Range with ints excludes its upper bound, hence the +1; the +2 adds the head and
        // tail. With bounds 5 and 10 the array holds 7 to 12 entries.
        int bodyLength = Random.Range(_minimumMiddleBodyNumber, _maximumMiddleBodyNumber + 1) + 2;
        _slitherSuckerBody = new Transform[bodyLength];

        _slitherSuckerBody[0] = _slitherSuckerSprite.GetChild(0);

        _slitherSuckerBody[bodyLength - 1] = _slitherSuckerSprite.GetChild(1);
        // Only the first generated bone uses this choice; after it, the offset is reset to the
        // body offset for every later bone and for the tail.
        float offset = _useBodyAsTail ? Variables.EnemyVariables.SLITHERSUCKERBODYOFFSET : Variables.EnemyVariables.SLITHERSUCKERTAILOFFSET;
        for(int i = 1; i < bodyLength - 1; ++i)
        {
            Transform bodyTransform = new GameObject("SlitherSuckerBone" + i).transform;
            // Parenting each bone to the one before, with a local y offset, makes the chain a
            // hierarchy, so rotating one bone carries every bone after it.
            bodyTransform.SetParent(_slitherSuckerBody[i - 1], false);
            bodyTransform.localPosition = new Vector3(0f, offset, 0f);
            _slitherSuckerBody[i] = bodyTransform;

            offset = Variables.EnemyVariables.SLITHERSUCKERBODYOFFSET;

            GameObject body = bodyTransform.gameObject;
            SpriteRenderer bodyRenderer = body.AddComponent<SpriteRenderer>();
            bodyRenderer.sprite = _aiController.GetSlitherSuckerBodySprite();
            bodyRenderer.sortingLayerName = _layerOrderName;
            bodyRenderer.sortingOrder = _layerOrderStart + i;
        }

        // The tail keeps its own sprite and is moved to the end of the generated chain; with zero
        // middle bones it is parented straight to the head.
        _slitherSuckerBody[bodyLength - 1].SetParent(_slitherSuckerBody[bodyLength - 2], false);
        _slitherSuckerBody[bodyLength - 1].localPosition = new Vector3(0f, offset, 0f);
        _slitherSuckerBody[bodyLength - 1].GetComponent<SpriteRenderer>().sortingOrder =
            _layerOrderStart + bodyLength - 1;

        // Last Bone
        _targetPosition.position = _slitherSuckerBody[bodyLength - 1].GetChild(0).position;

        // The head is the anchor that detection, pull forces and gizmos measure from. The target
        // starts at the tail's end, so this distance is the full stretched reach.
        _slitherSuckerCenter = _slitherSuckerBody[0];
        _targetRangeLimit = (_targetPosition.position - _slitherSuckerCenter.position).magnitude;
    }

    private void SetIK()
    {
        int bodyLength = _slitherSuckerBody.Length;

        _slitherSuckerSolver = gameObject.AddComponent<FabrikSolver2D>();
        // Solving from the current pose lets the chain continue from where it was left on the
        // previous solve.
        _slitherSuckerSolver.solveFromDefaultPose = false;

        IKChain2D firstChain = _slitherSuckerSolver.GetChain(0);
        firstChain.target = _targetPosition;
        firstChain.effector = _slitherSuckerBody[bodyLength - 1].GetChild(0);
        // Covers every bone from head to tail plus the effector child, so the chain reaches all
        // the way back to the head.
        firstChain.transformCount = bodyLength + 1;

        // The solver is handed to the controller and is not driven from this class.
        _aiController.AddIKSolver(_slitherSuckerSolver);
    }
    
    /// <summary>
    /// State changes run per frame, while forces are applied in the fixed step below.
    /// </summary>
    protected override void AliveTick(float deltaTime)
    {
        SetSlitherSuckerState();
    }

    protected override void AliveFixedTick(float fixedDeltaTime)
    {
        CalculateMoveDirection();
        ApplyMovement(fixedDeltaTime);
        CenterPullForce(fixedDeltaTime);
    }

    /// <summary>
    /// Basic and Player switch on the detection radius alone. Attached is left only once the joint
    /// is gone, through Grogui, which GroguiCooldown returns to Basic after _attachCooldownTime.
    /// Grogui itself falls to the default case here.
    /// </summary>
    private void SetSlitherSuckerState()
    {
        float distance;
        switch(_state)
        {
            case Variables.SlitherSuckerState.Basic:
                if (CheckPlayerDetectionState(out distance))
                {
                    ChangeState(Variables.SlitherSuckerState.Player);
                }
                break;

            case Variables.SlitherSuckerState.Player:
                if (!CheckPlayerDetectionState(out distance))
                {
                    ChangeState(Variables.SlitherSuckerState.Basic);
                }
                break;
            case Variables.SlitherSuckerState.Attached:
                // Reported every frame while attached, and cleared when the hold ends.
                _aiController.SetRevealedPosition(_targetPosition.position, true);
                // Unity destroys a FixedJoint2D that exceeds its break force, and a break force is
                // set only by AttachBreakForceCooldown, so this branch runs once the grabbed
                // entity pulls free after that delay.
                if (_attachedJoint == null)
                {
                    _attachedEntity.Unattach();
                    _attachedEntity = null;
                    ChangeState(Variables.SlitherSuckerState.Grogui);
                    _aiController.SetRevealedPosition(Vector3.zero, false);
                    StartCoroutine(GroguiCooldown());
                    _aiController.PlaySFX3D(Variables.SFXTypes.SlitherSucker, Variables.SFXActions.Bounce, _targetPosition.position);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Measures from the head, not from the moving target. With a reach of 4 and the default factor
    /// of 1.5, the player is detected within 6 units. Callers ignore the out distance.
    /// </summary>
    private bool CheckPlayerDetectionState(out float distance)
    {
        Vector3 direction = _aiController.GetPlayerPosition() - _slitherSuckerCenter.position;
        distance = direction.magnitude;
        return distance <= _targetRangeLimit * _playerExtraRangePercentage;
    }

    /// <summary>
    /// Basic and Grogui both clear both animator flags, so the animator cannot tell them apart.
    /// </summary>
    private void ChangeState(Variables.SlitherSuckerState newState)
    {
        _state = newState;

        _animator.SetBool("Attached", _state == Variables.SlitherSuckerState.Attached);
        _animator.SetBool("Chasing", _state == Variables.SlitherSuckerState.Player);
    }

    private IEnumerator GroguiCooldown()
    {
        yield return _attachCooldownDelay;
        ChangeState(Variables.SlitherSuckerState.Basic);
    }

    /// <summary>
    /// Only the Eaten death state is animated here. Each step, every remaining segment, head first,
    /// moves toward the hunter and is turned against the segment ahead of it. A segment that
    /// arrives spawns gibs and is destroyed.
    /// </summary>
    protected override void DeadFixedTick(float fixedDeltaTime)
    {
        if (_deathState != Variables.EnemyDeathState.Eaten)
            return;

        // Equals(null) also catches a destroyed Unity object held through the interface, which the
        // plain null check misses.
        if (_entityToFeed == null || _entityToFeed.Equals(null))
        {
            BurstEnemy();
            return;
        }

        // The speed grows every fixed step, so the segments accelerate toward the hunter.
        _eatenSpeed += _eatenAcceleration * fixedDeltaTime;
        bool shouldDestroyEnemy = true;

        Vector3 target = _entityToFeed.GetHunterPosition();
        // The point each segment turns against: the hunter for the head, then the last segment
        // that has not yet arrived.
        Vector3 previousPosition = target;
        
        for (int i = 0; i < _slitherSuckerBody.Length; i++)
        {
            // Already eaten
            if (_slitherSuckerBody[i] == null)
            {
                previousPosition = target;
                continue;
            }

            _slitherSuckerBody[i].transform.position = Vector3.MoveTowards(_slitherSuckerBody[i].transform.position, target, fixedDeltaTime * _eatenSpeed);

            Vector3 direction = previousPosition - _slitherSuckerBody[i].transform.position;

            // For the head, direction points toward the hunter. Negating it makes the angle below
            // turn the head's x axis toward the hunter, while each later segment's x axis points
            // away from the segment ahead.
            if (i == 0)
                direction = -direction;

            float angle = Mathf.Atan2(-direction.y, -direction.x) * Mathf.Rad2Deg;
            Quaternion rotation = Quaternion.Euler(0f, 0f, angle);
            // Turning a tenth of the way each fixed step smooths the rotation.
            _slitherSuckerBody[i].rotation = Quaternion.Slerp(_slitherSuckerBody[i].rotation, rotation, 0.1f);

            // MoveTowards lands exactly on the target once it is within this step's reach, so the
            // exact comparison succeeds.
            if (target == _slitherSuckerBody[i].transform.position)
            {
                // Play audio

                PlayFeedAudio(_slitherSuckerBody[i].position);

                Instantiate(_slitherGibs, _slitherSuckerBody[i].position, _slitherSuckerBody[i].rotation);
                // Destroy takes effect at the end of the frame; after that the entry compares
                // equal to null and is skipped.
                Destroy(_slitherSuckerBody[i].gameObject);
            }
            else
            {
                shouldDestroyEnemy = false;
                previousPosition = _slitherSuckerBody[i].position;
            }
        }

        // Reached only when every segment either arrived this step or was already gone.
        if (shouldDestroyEnemy)
            BurstEnemy();
    }

    /// <summary>
    /// Releases the grabbed entity before the base teardown, so it is not left attached to a
    /// destroyed joint.
    /// </summary>
    public override void DestroyEnemy()
    {
        if (_attachedEntity != null && !_attachedEntity.Equals(null))
        {
            _attachedEntity.Unattach();
            _attachedEntity = null;
        }

        base.DestroyEnemy();
    }

    /// <summary>
    /// The base result is discarded. Outside the Player state the target gets no steering, so only
    /// the pull forces move it.
    /// </summary>
    protected override void CalculateMoveDirection()
    {
        base.CalculateMoveDirection();
        _moveDirection = Vector3.zero;

        if (_state == Variables.SlitherSuckerState.Player)
        {
            _moveDirection = _aiController.GetPlayerDirection(_targetPosition);
            _moveDirection.z = 0f;
            _moveDirection.Normalize();

            // When this holds, the direction becomes half away from the player plus half back
            // toward the head. For a player at (1,0) and the head at (0,1), the result is (-0.5,
            // 0.5), which is left unnormalized at about 0.71.
            if (_feedSinceState <= _aiController.GetStageState())
            {
                _moveDirection = -_moveDirection * 0.5f + (_slitherSuckerCenter.position - _targetPosition.position).normalized * .5f;
            }
        }
    }

    /// <summary>
    /// Velocity is changed directly on the target's body, and the chain follows through the solver.
    /// Speed is capped at _currentMaximumMoveSpeed.
    /// </summary>
    protected override void ApplyMovement(float deltaTime)
    {
        Vector2 force = (Vector2)_moveDirection * _acceleration;

        _rigidbody.velocity += force * deltaTime;

        _rigidbody.velocity = Vector3.ClampMagnitude(_rigidbody.velocity, _currentMaximumMoveSpeed);
    }

    /// <summary>
    /// Outside the reach, outward velocity is removed. While attached, an extra force grows with
    /// distance between the minimum and maximum radius.
    /// </summary>
    private void CenterPullForce(float deltaTime)
    {
        // Center Pull Force
        
        Vector2 pullDirection = _slitherSuckerCenter.position - _targetPosition.position;

        float distanceToCenter = pullDirection.magnitude;
        if (distanceToCenter >= _targetRangeLimit)
        {
            pullDirection.Normalize();

            // Stopping Force
            float force = Mathf.Min(Vector3.Dot(_rigidbody.velocity, pullDirection), _minimumStoppingForce);
            _rigidbody.velocity -= pullDirection * force;
        }

        if (_state == Variables.SlitherSuckerState.Attached)
        {
            // With the default 0.65, the pull starts at 65% of the reach.
            float minimumRadius = _targetRangeLimit * _minimumRadiusPercentage;

            // Pull Force
            if (distanceToCenter >= minimumRadius)
            {
                float lerpD = distanceToCenter - minimumRadius;
                float distanceOffset = _targetRangeLimit * (_maximumRadiusPercentage - _minimumRadiusPercentage);
                lerpD = lerpD / distanceOffset;

                // Mathf.Lerp clamps its fraction to 0..1, so beyond the maximum radius the force
                // stays at its maximum. With a reach of 4, the band runs from 2.6 to 3.8; at 3.2
                // the fraction is 0.5 and the force is 17.5.
                float pullForceAmount = Mathf.Lerp(_minimumPullForce, _maximumPullForce, lerpD);
                _rigidbody.AddForce(pullDirection.normalized * pullForceAmount, ForceMode2D.Force);
            }
        }
    }
    
    /// <summary>
    /// Ignored while already attached or during Grogui. The joint sits on the target object and
    /// starts with Unity's default infinite break force, so it cannot break before
    /// AttachBreakForceCooldown arms it.
    /// </summary>
    protected override void AttachSomething(IAttachable something)
    {
        if (_state == Variables.SlitherSuckerState.Attached || _state == Variables.SlitherSuckerState.Grogui)
            return;
        
        _attachedEntity = something;

        something.Attach();

        Rigidbody2D rigidbody = something.GetRigidbody2D();

        FixedJoint2D joint = _targetPosition.gameObject.AddComponent<FixedJoint2D>();
        joint.connectedBody = rigidbody;
        _attachedJoint = joint;

        ChangeState(Variables.SlitherSuckerState.Attached);

        StartCoroutine(AttachBreakForceCooldown());
        _aiController.PlaySFX3D(Variables.SFXTypes.SlitherSucker, Variables.SFXActions.Swallow, _targetPosition.position);
    }

    /// <summary>
    /// Arms the joint after a short grace period. From then on, the entity's pull can break it,
    /// which SetSlitherSuckerState sees as a null joint.
    /// </summary>
    private IEnumerator AttachBreakForceCooldown()
    {
        yield return _attachBreakForceDelay;
        _attachedJoint.breakForce = _playerBreakForce;
        _attachedJoint.breakTorque = _playerBreakForce;
    }

    /// <summary>
    /// Editor view of the radii: the default colour marks the reach, cyan the player detection, and
    /// green and red the pull band. Nothing is drawn until the body is built.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (_slitherSuckerCenter == null)
            return;

        Gizmos.DrawWireSphere(_slitherSuckerCenter.position, _targetRangeLimit);
        
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(_slitherSuckerCenter.position, _targetRangeLimit * _playerExtraRangePercentage);

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(_slitherSuckerCenter.position, _targetRangeLimit * _minimumRadiusPercentage);

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(_slitherSuckerCenter.position, _targetRangeLimit * _maximumRadiusPercentage);
    }
}
