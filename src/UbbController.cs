
/*
 * Drives a creature that turns toward a chosen direction and then moves in single impulses
 * separated by cooldowns. Each fixed step it picks that direction by priority: flee or chase the
 * detected player, chase a hunted creature, flee feared ones, or wander after a random idle time.
 * Detection callbacks fill the player, hunt and fear fields that this choice reads. Things that
 * touch it are held by joints until BounceAttached releases them and throws them away, followed by
 * a bounce cooldown. Eating is bracketed by StartEating and GiveNutrients.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UbbController : EnemyController
{
    [Header("Gibs")]
    [SerializeField]
    private ParticleSystem _ubbGibs;

    [Header("Impulse Data")]
    [SerializeField]
    private float _impulseForce = 5f;

    [SerializeField]
    private float _impulseCooldownTime = 0.75f;
    /// <summary>
    /// Set to _impulseCooldownTime after each impulse and counted down in frame time by
    /// ApplyCooldowns; while it runs, the direction stays zero.
    /// </summary>
    private float _impulseCooldownCounter;
    private bool _inImpulseCooldown;

    [Header("IdleData")]
    [SerializeField]
    private float _minimumRandomIdleTime = 1f;

    [SerializeField]
    private float _maximumRandomIdleTime = 5f;

    /// <summary>
    /// Fixed-step countdown before a random wander direction is picked; re-rolled between the idle
    /// bounds after each impulse.
    /// </summary>
    private float _idleCounter;

    [Header("Animation Data")]
    [SerializeField]
    private Animator _animator;

    [Header("Bounce Data")]
    [SerializeField]
    private float _bounceForce = 15f;

    [SerializeField]
    private float _bounceCooldownTime = 1f;

    private WaitForSeconds _bounceCooldownDelay;

    /// <summary>
    /// Both lists grow together in AttachSomething, so joint i belongs to attachable i.
    /// </summary>
    private List<IAttachable> _attachableList;
    private List<FixedJoint2D> _attachedJointList;

    /// <summary>
    /// _isContracting runs from the first grab until BounceAttached, and _hasBounced lasts for the
    /// bounce cooldown; either one stops all movement.
    /// </summary>
    private bool _isContracting;
    private bool _hasBounced;
    private bool _isEating;

    /// <summary>
    /// _closeHunt is the first hunted creature seen and is kept until it leaves detection;
    /// _fearList holds every feared creature in range.
    /// </summary>
    private Transform _closeHunt;
    private List<Transform> _fearList;
    private PlayerReceptor _playerReceptor;

    /// <summary>
    /// Either 1 or -1, passed by reference so GetEscapeDirection can update it between calls.
    /// </summary>
    private float _fleeSideDirection;

    public override void Init(AIController aiController, Material stencilMaterial, IEnemySpawner spawner)
    {
        base.Init(aiController, stencilMaterial, spawner);

        _fearList = new List<Transform>();
        _attachableList = new List<IAttachable>();
        _attachedJointList = new List<FixedJoint2D>();

        // The animation events component gets this controller; in this class a contraction ends
        // only in BounceAttached.
        _animator.GetComponent<UbbAnimationEvents>().Init(this);

        _bounceCooldownDelay = new WaitForSeconds(_bounceCooldownTime);

        _idleCounter = UnityEngine.Random.Range(_minimumRandomIdleTime, _maximumRandomIdleTime);

        // Random.Range with ints excludes its upper bound, so this yields 0 or 1, mapped to 1 or
        // -1.
        _fleeSideDirection = UnityEngine.Random.Range(0, 2) > 0 ? 1 : -1;
    }
    
    protected override void AliveTick(float deltaTime)
    {
        ApplyCooldowns(deltaTime);
    }

    protected override void AliveFixedTick(float fixedDeltaTime)
    {
        // Null entries are pruned first so GetFearDirection only reads live transforms. With no
        // direction, there is nothing to turn toward or push along.
        UpdateDetectionListFromNulls();
        CalculateMoveDirection(fixedDeltaTime);
        if (_moveDirection == Vector3.zero)
            return;

        ApplyRotation(fixedDeltaTime);
        ApplyMovement(fixedDeltaTime);
    }

    /// <summary>
    /// Runs in frame time while impulses happen in fixed time; the flag drops once the counter
    /// reaches zero or below.
    /// </summary>
    private void ApplyCooldowns(float deltaTime)
    {
        if (!_inImpulseCooldown)
            return;

        _impulseCooldownCounter -= deltaTime;
        _inImpulseCooldown = _impulseCooldownCounter > 0f;
    }

    /// <summary>
    /// The checks run in a fixed order: contraction or bounce cooldown, impulse cooldown, player,
    /// hunt, fears, then idle wandering. The result is flattened to the plane and normalized.
    /// </summary>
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
        }
        else if (_playerReceptor != null || _closeHunt != null)
        {
            if (_playerReceptor != null)
            {
                // A player type that is both feared and hunted is fled from. If it is neither, the
                // previous direction is kept.
                if ((_playerReceptor.GetPlayerType() & _creatureFears) != 0)
                {
                    _moveDirection = _aiController.GetEscapeDirection(transform.position, transform.position - _playerReceptor.transform.position, ref _fleeSideDirection);
                }
                else if ((_playerReceptor.GetPlayerType() & _creatureHunts) != 0)
                {
                    _moveDirection = _playerReceptor.transform.position - transform.position;
                    // Comparing squared lengths picks the nearer of player and hunt without square
                    // roots.
                    if (_closeHunt != null)
                    {
                        // If Player it's further away than the hunt, follow hunt
                        if (_moveDirection.sqrMagnitude > (_closeHunt.position - transform.position).sqrMagnitude)
                        {
                            _moveDirection = _closeHunt.position - transform.position;
                        }
                    }
                }
            }
            else
            {
                _moveDirection = _closeHunt.position - transform.position;
            }
        }
        else if (_fearList.Count > 0)
        {
            // GetFearDirection points toward the feared creatures, so it is negated to get the way
            // out.
            _moveDirection = _aiController.GetEscapeDirection(transform.position, -GetFearDirection(), ref _fleeSideDirection);
        }
        else if (_moveDirection == Vector3.zero)
        {
            // Entered only with no direction. A chosen wander direction stays non-zero, so it is
            // kept each step until the impulse fires and the cooldown zeroes it.
            _idleCounter -= fixedDeltaTime;
            if (_idleCounter <= 0f)
            {
                Vector3 direction = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0);
                direction.Normalize();

                _moveDirection = _aiController.GetEscapeDirection(transform.position, direction, ref _fleeSideDirection);
            }
        }

        _moveDirection.z = 0f;
        _moveDirection.Normalize();
    }

    /// <summary>
    /// Pushes only when facing within 5 degrees of the direction. Scaling by mass makes the speed
    /// change equal _impulseForce for any mass, since an impulse changes velocity by impulse
    /// divided by mass.
    /// </summary>
    protected override void ApplyMovement(float deltaTime)
    {
        if(Vector3.Angle(transform.up, _moveDirection) <= 5)
        {
            _rigidbody.AddForce(_moveDirection * _impulseForce * _rigidbody.mass, ForceMode2D.Impulse);

            // Apply Cooldowns
            _impulseCooldownCounter = _impulseCooldownTime;
            _inImpulseCooldown = true;
            // A fresh idle time makes wandering wait again after every push.
            _idleCounter = UnityEngine.Random.Range(_minimumRandomIdleTime, _maximumRandomIdleTime);
        }
    }

    /// <summary>
    /// Each fixed step adds _acceleration to the angular velocity, signed by the side the direction
    /// lies on, not scaled by time, then clamps it to ±_maximumVelocity. An exact zero angle adds
    /// nothing.
    /// </summary>
    protected void ApplyRotation(float deltaTime)
    {
        float angle = Vector3.SignedAngle(transform.up, _moveDirection, Vector3.forward);

        float rotation = 0;

        if(angle > 0)
        {
            rotation = _acceleration;
        }
        else if (angle < 0)
        {
            rotation = -_acceleration;
        }

        _rigidbody.angularVelocity += rotation;

        _rigidbody.angularVelocity = Mathf.Clamp(_rigidbody.angularVelocity, -_maximumVelocity, _maximumVelocity);
    }

    protected override void SpawnGibs()
    {
        Instantiate(_ubbGibs, transform.position, transform.rotation);
    }

    /// <summary>
    /// Held entities are released only while a contraction is in progress, because BounceAttached
    /// empties the list when it ends one.
    /// </summary>
    public override void DestroyEnemy()
    {
        if (_isContracting)
        {
            for (int i = 0; i < _attachableList.Count; ++i)
            {
                if(_attachableList[i] != null && !_attachableList[i].Equals(null))
                {
                    _attachableList[i].Unattach();
                }
            }
        }

        base.DestroyEnemy();
    }
    
    /// <summary>
    /// Ignores grabs during the bounce cooldown, the Noty creature type, and entities already held.
    /// Every grab adds its own joint, but only the first grab of a contraction sets the Bounce
    /// trigger.
    /// </summary>
    protected override void AttachSomething(IAttachable something)
    {
        if (_hasBounced)
            return;

        if (something.GetCreatureType() == Variables.Creatures.Noty)
            return;

        if (_attachableList.Contains(something))
            return;

        something.Attach();
        _attachableList.Add(something);

        Rigidbody2D rigidbody = something.GetRigidbody2D();

        FixedJoint2D joint = gameObject.AddComponent<FixedJoint2D>();
        joint.connectedBody = rigidbody;
        _attachedJointList.Add(joint);

        if (_isContracting)
            return;

        _isContracting = true;
        _animator.SetTrigger("Bounce");
    }

    /// <summary>
    /// Destroys every joint and releases each entity that still exists, throwing it away with
    /// _bounceForce only while alive. Clearing both lists together keeps their indices aligned for
    /// the next grab.
    /// </summary>
    public void BounceAttached()
    {
        _aiController.PlaySFX3D(Variables.SFXTypes.Ubb, Variables.SFXActions.Bounce, transform.position);
        _isContracting = false;

        for (int i = 0; i < _attachableList.Count; ++i)
        {
            Destroy(_attachedJointList[i]);

            if (_attachableList[i] != null && !_attachableList[i].Equals(null))
            {
                _attachableList[i].Unattach();

                if (_deathState == Variables.EnemyDeathState.Alive)
                {
                    _attachableList[i].Bounce(transform.position, _bounceForce);
                }
            }
        }

        _attachableList.Clear();
        _attachedJointList.Clear();
        StartCoroutine(BounceCooldown());
    }

    /// <summary>
    /// _hasBounced blocks movement and grabbing for _bounceCooldownTime, after which the DoneBounce
    /// trigger is set.
    /// </summary>
    private IEnumerator BounceCooldown()
    {
        _hasBounced = true;
        yield return _bounceCooldownDelay;
        _hasBounced = false;
        _animator.SetTrigger("DoneBounce");
    }

    /// <summary>
    /// Sums unit vectors toward each feared creature, unnormalized. Fears at (2,0) and (0,3)
    /// relative to this creature give (1,1).
    /// </summary>
    private Vector3 GetFearDirection()
    {
        Vector3 direction = Vector3.zero;

        for (int i = 0; i < _fearList.Count; ++i)
        {
            direction += (_fearList[i].position - transform.position).normalized;
        }

        return direction;
    }

    private void UpdateDetectionListFromNulls()
    {
        // Walks backwards so RemoveAt does not shift entries that are still unchecked.
        for (int i = _fearList.Count - 1; i >= 0; --i)
        {
            if(_fearList[i] == null)
            {
                _fearList.RemoveAt(i);
            }
        }
    }

    protected override void DetectingPlayer(PlayerReceptor playerReceptor)
    {
        _playerReceptor = playerReceptor;
    }

    protected override void UndetectingPlayer(PlayerReceptor playerReceptor)
    {
        // Clears the player only if the leaving receptor is the one stored.
        if (_playerReceptor == playerReceptor)
            _playerReceptor = null;
    }

    /// <summary>
    /// Hunted is checked before feared, so a type matching both counts as a hunt. Only the first
    /// hunt is kept, and later ones are ignored while it is set.
    /// </summary>
    protected override void DetectingEnemy(CollisionController collisionController)
    {
        Variables.Creatures creatureType = collisionController.CreatureType;
        if ((creatureType & _creatureHunts) != 0)
        {
            if(_closeHunt == null)
            {
                _closeHunt = collisionController.transform;
            }
        }
        else if ((creatureType & _creatureFears) != 0)
        {
            if(!_fearList.Contains(collisionController.transform))
                _fearList.Add(collisionController.transform);
        }
    }

    /// <summary>
    /// Mirrors DetectingEnemy, with the hunt checked first, so a type matching both is never
    /// removed from the fear list here.
    /// </summary>
    protected override void UndetectingEnemy(CollisionController collisionController)
    {
        Variables.Creatures creatureType = collisionController.CreatureType;
        if ((creatureType & _creatureHunts) != 0)
        {
            if(_closeHunt != null && _closeHunt == collisionController.transform)
            {
                _closeHunt = null;
            }
        }
        else if ((creatureType & _creatureFears) != 0)
        {
            if (_fearList.Contains(collisionController.transform))
                _fearList.Remove(collisionController.transform);
        }
    }

    /// <summary>
    /// Accepts only the Noty creature type, only while a player is detected, and only when no
    /// eating, contraction or bounce cooldown is in progress.
    /// </summary>
    public override bool CanEat(Variables.StageState feedSinceStatge, Variables.Creatures creatureType)
    {
        return !_isEating && !_hasBounced && !_isContracting && _playerReceptor != null && creatureType == Variables.Creatures.Noty;
    }

    public override Vector3 GetHunterPosition()
    {
        return transform.position;
    }

    /// <summary>
    /// Ends the eating started by StartEating, which lets CanEat accept food again.
    /// </summary>
    public override void GiveNutrients(int nutrients)
    {
        _animator.SetTrigger("Eat");
        _aiController.PlaySFX3D(Variables.SFXTypes.Ubb, Variables.SFXActions.Swallow, transform.position);
        _isEating = false;
    }

    public override void StartEating()
    {
        _isEating = true;
    }
}
