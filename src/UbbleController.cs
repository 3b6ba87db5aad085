/*
 * Drives a creature that moves in single impulses: it turns toward a target by stepping its
 * angular velocity, fires one impulse once it faces within 5 degrees, then waits out a cooldown
 * and, when idle, a random pause before picking a new direction. The target is the detected player
 * receptor if its type is hunted, else the first hunted enemy seen, else a random escape direction
 * from the AI controller. Each object passed to AttachSomething is held by a FixedJoint2D while
 * the Bounce animation plays; BounceAttached then releases and flings them all, and a coroutine
 * blocks movement and new attachments for _bounceCooldownTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UbbleController : EnemyController
{
    #region Variables

    [Header("Impulse Data")]
    [SerializeField] private float _impulseForce = 10f;
    [SerializeField] private float _impulseCooldownTime = .5f;
    private float _impulseCooldownCounter;
    private bool _inImpulseCooldown;

    [Header("IdleData")]
    [SerializeField] private float _minimumRandomIdleTime = 1f;
    [SerializeField] private float _maximumRandomIdleTime = 3f;

    [Header("Gibs")]
    [SerializeField] private ParticleSystem _ubbleGibs;
    private float _idleCounter;

    [Header("Animation Data")]
    [SerializeField] private Animator _animator;
    [SerializeField] private float _minimumBlinkTime = 2f;
    [SerializeField] private float _maximumBlinkTime = 7f;
    private float _blinkCounter;

    [Header("Bounce Data")]
    [SerializeField] private float _bounceForce = 15f;
    [SerializeField] private float _bounceCooldownTime = 1f;
    /// <summary>
    /// Created once in Init and reused by every BounceCooldown run instead of allocating a new wait
    /// per bounce.
    /// </summary>
    private WaitForSeconds _bounceCooldownDelay;

    /// <summary>
    /// Index-aligned with _attachedJointList: AttachSomething adds to both together, and
    /// BounceAttached relies on entry i of each belonging to the same object.
    /// </summary>
    private List<IAttachable> _attachableList;
    private List<FixedJoint2D> _attachedJointList;

    private bool _isContracting;
    private bool _hasBounced;

    private Transform _closeHunt;
    private PlayerReceptor _playerReceptor;

    private float _fleeSideDirection;

    #endregion Variables

    #region ParentMethods

    public override void Init(AIController aiController, Material stencilMaterial, IEnemySpawner spawner)
    {
        base.Init(aiController, stencilMaterial, spawner);

        _attachableList = new List<IAttachable>();
        _attachedJointList = new List<FixedJoint2D>();

        _animator.GetComponent<UbbleAnimationEvents>().Init(this);
        _blinkCounter = UnityEngine.Random.Range(_minimumBlinkTime, _maximumBlinkTime);
        _bounceCooldownDelay = new WaitForSeconds(_bounceCooldownTime);

        // Random.Range with int bounds excludes the upper one, so this picks 0 or 1 and maps it to
        // a side of -1 or 1, passed by ref to the escape-direction query.
        _fleeSideDirection = UnityEngine.Random.Range(0, 2) > 0 ? 1 : -1;
    }

    protected override void AliveTick(float deltaTime)
    {
        ApplyCooldowns(deltaTime);
        ApplyAnimations(deltaTime);
    }

    protected override void AliveFixedTick(float fixedDeltaTime)
    {
        CalculateMoveDirection(fixedDeltaTime);

        // Rotation and the impulse check are skipped while bouncing, contracting, in impulse
        // cooldown or waiting out the idle pause, since all of those leave the direction at zero.
        if (_moveDirection == Vector3.zero) return; // no need to move.
        ApplyRotation(fixedDeltaTime);
        ApplyMovement(fixedDeltaTime);
    }

    private void ApplyCooldowns(float deltaTime)
    {
        if (!_inImpulseCooldown) return;

        // Counted down in AliveTick rather than the fixed tick; ApplyMovement restarts it after
        // each impulse.
        _impulseCooldownCounter -= deltaTime;
        _inImpulseCooldown = _impulseCooldownCounter > 0;
    }

    protected void CalculateMoveDirection(float fixedDeltaTime)
    {
        if (_hasBounced || _isContracting)
        {
            _moveDirection = Vector3.zero;
            return;
        }

        if (_inImpulseCooldown)
        {
            _moveDirection = Vector3.zero;
            return;
        }

        if (_playerReceptor != null)
        {
            // A detected player whose type isn't hunted leaves _moveDirection as it was; a
            // detected player also takes precedence over any close hunt.
            if ((_playerReceptor.GetPlayerType() & _creatureHunts) != 0)
            {
                _moveDirection = _playerReceptor.transform.position - transform.position;
            }
        }
        else if (_closeHunt != null)
        {
            _moveDirection = _closeHunt.position - transform.position;
        } else if (_moveDirection == Vector3.zero)
        {
            _idleCounter -= fixedDeltaTime;
            if (_idleCounter <= 0)
            {
                Vector3 randomDirection = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f);
                randomDirection.Normalize();
                _moveDirection = _aiController.GetEscapeDirection(transform.position, randomDirection, ref _fleeSideDirection);
            }
        }

        // Flattened to the 2D plane and made unit length so rotation and impulse size don't depend
        // on the target's distance.
        _moveDirection.z = 0f;
        _moveDirection.Normalize();
    }

    protected override void ApplyMovement(float deltaTime)
    {
        if (Vector3.Angle(transform.up, _moveDirection) <= 5f)
        {
            // Multiplying by mass makes the velocity change equal _impulseForce whatever the
            // body's mass, e.g. 10 units per second by default.
            _rigidbody.AddForce(_moveDirection * _impulseForce * _rigidbody.mass, ForceMode2D.Impulse);
            _impulseCooldownCounter = _impulseCooldownTime;
            _inImpulseCooldown = true;
            _idleCounter = Random.Range(_minimumRandomIdleTime, _maximumRandomIdleTime);
        }
    }

    protected void ApplyRotation(float deltaTime)
    {
        // Positive means the target lies counterclockwise about z, which matches positive
        // angularVelocity in 2D.
        float angleDifference = Vector3.SignedAngle(transform.up, _moveDirection, Vector3.forward);

        float appliedForce = 0f;
        if (angleDifference > 0)
        {
            appliedForce = _acceleration;
        }
        else if (angleDifference < 0)
        {
            appliedForce = -_acceleration;
        }

        // Adds a fixed step of _acceleration every fixed tick with no easing near the target, then
        // keeps the spin within plus or minus _maximumVelocity; at an exact zero angle the spin is
        // left unchanged.
        _rigidbody.angularVelocity += appliedForce;
        _rigidbody.angularVelocity = Mathf.Clamp(_rigidbody.angularVelocity, -_maximumVelocity, _maximumVelocity);
    }

    protected override void ApplyAnimations(float deltaTime)
    {
        _blinkCounter -= deltaTime;
        if (_blinkCounter <= 0)
        {
            _animator.SetTrigger("Blink");
            _blinkCounter = UnityEngine.Random.Range(_minimumBlinkTime, _maximumBlinkTime);
        }

        _animator.SetBool("Chasing", _playerReceptor != null || _closeHunt != null);
    }

    protected override void SpawnGibs()
    {
        Instantiate(_ubbleGibs, transform.position, transform.rotation);
    }

    public override void DestroyEnemy()
    {
        // While contracting, objects are still jointed to this creature, so they are released
        // before the base destroy.
        if (_isContracting)
        {
            for (int i = 0; i < _attachableList.Count; i++)
            {
                // Equals(null) catches attached Unity objects that were destroyed, which a plain
                // null check on the interface reference does not.
                if (_attachableList[i] != null && !_attachableList[i].Equals(null))
                    _attachableList[i].Unattach();
            }
        }

        base.DestroyEnemy();
    }

    #endregion ParentMethods

    #region AbilityMethods

    protected override void AttachSomething(IAttachable something)
    {
        if (_hasBounced) return;

        // An object already held is ignored so it never gets a second joint.
        if (_attachableList.Contains(something)) return;

        something.Attach();
        _attachableList.Add(something);

        Rigidbody2D detachableRB = something.GetRigidbody2D();

        FixedJoint2D joint = gameObject.AddComponent<FixedJoint2D>();
        joint.connectedBody = detachableRB;

        _attachedJointList.Add(joint);

        // Only the first attachment of a contraction starts the Bounce animation; later ones join
        // the same bounce.
        if (_isContracting) return;

        _isContracting = true;
        _animator.SetTrigger("Bounce");
    }

    public void BounceAttached()
    {
        _aiController.PlaySFX3D(Variables.SFXTypes.Ubb, Variables.SFXActions.Bounce, transform.position);

        _isContracting = false;

        for (int i = 0; i < _attachableList.Count; i++)
        {
            Destroy(_attachedJointList[i]);

            if (_attachableList[i] != null && !_attachableList[i].Equals(null))
            {
                _attachableList[i].Unattach();
                _attachableList[i].Bounce(transform.position, _bounceForce);
            }
        }

        _attachableList.Clear();
        _attachedJointList.Clear();

        // Keeps _hasBounced true for the cooldown, so movement stays zero and AttachSomething
        // refuses new objects until DoneBounce fires.
        StartCoroutine(BounceCooldown());
    }

    IEnumerator BounceCooldown()
    {
        _hasBounced = true;
        yield return _bounceCooldownDelay;
        _hasBounced = false;
        _animator.SetTrigger("DoneBounce");
    }

    #endregion AbilityMethods

    #region AwarenessMethods

    protected override void DetectingPlayer(PlayerReceptor playerReceptor)
    {
        _playerReceptor = playerReceptor;
    }

    protected override void UndetectingPlayer(PlayerReceptor playerReceptor)
    {
        if (_playerReceptor == playerReceptor)
            _playerReceptor = null;
    }

    protected override void DetectingEnemy(CollisionController collisionController)
    {
        // Keeps only the first hunted creature seen; others are ignored until that one leaves
        // detection.
        if ((collisionController.CreatureType & _creatureHunts) != 0 && _closeHunt == null)
        {
            _closeHunt = collisionController.transform;
        }
    }

    protected override void UndetectingEnemy(CollisionController collisionController)
    {
        if ((collisionController.CreatureType & _creatureHunts) != 0 && _closeHunt != null && _closeHunt == collisionController.transform)
        {
            _closeHunt = null;
        }
    }
    #endregion AwarenessMethods
}
