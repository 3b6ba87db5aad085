/*
 * Provides the shared life cycle of every enemy. Init stores references, swaps sprite materials,
 * initialises the child collision controllers and sets the speed cap, after which an outside
 * caller drives Tick and FixedTick. While the enemy is alive, the subclass movement hooks run.
 * Once it is eaten, the body is pulled toward its eater until it arrives or the eater is gone, and
 * then it gives nutrients, plays audio, spawns gibs and asks the AI controller to remove it.
 * Collision actions arrive through DoCollisionAction, which unpacks an object array and calls
 * virtual handlers that subclasses override.
 */
using UnityEngine;

public abstract class EnemyController : MonoBehaviour, IAttachable, IFeedable
{
    #region Movement and Rotation Data

    [Header("Movement and Rotation Data")]

    [SerializeField]
    protected float _acceleration = 10.0f;

    [SerializeField]
    protected float _maximumVelocity = 30.0f;

    [SerializeField]
    protected float _rotationLerpSpeed = 0.1f;

    /// <summary>
    /// Subclasses write this in CalculateMoveDirection and read it in ApplyMovement and
    /// ApplyRotation, so it must be computed first in each tick.
    /// </summary>
    protected Vector3 _moveDirection = Vector3.zero;
    /// <summary>
    /// This is the live speed cap. A bounce can lift it above _maximumVelocity, and
    /// UpdateMaximumSpeed then brings it back down.
    /// </summary>
    protected float   _currentMaximumMoveSpeed;

    #endregion
    
    #region Death Data

    [Header("Death Data")]

    [SerializeField]
    protected float _eatenAcceleration = 20.0f;

    /// <summary>
    /// This starts at zero and grows by _eatenAcceleration on each fixed tick of the pull toward
    /// the eater.
    /// </summary>
    protected float _eatenSpeed;
    /// <summary>
    /// Only GetEaten sets this. While it is null, DestroyEnemy gives out no nutrients.
    /// </summary>
    protected IFeedable _entityToFeed;

    #endregion

    #region Creature Data

    [Header("Creature Data")]

    [SerializeField]
    protected Variables.StageState _feedSinceState;

    [SerializeField]
    protected bool _isBig;

    [SerializeField]
    protected int _nutrients = 1;

    [SerializeField]
    protected Variables.Creatures _creatureType;

    //Mask for initial assign

    [SerializeField, EnumMask]
    protected Variables.Creatures _creatureFears;

    [SerializeField, EnumMask]
    protected Variables.Creatures _creatureHunts;

    /// <summary>
    /// Only Alive runs the subclass movement. Eaten and Dead both go to DeadFixedTick, which acts
    /// only on Eaten.
    /// </summary>
    protected Variables.EnemyDeathState _deathState = Variables.EnemyDeathState.Alive;

    #endregion

    #region References

    protected AIController        _aiController;
    protected CollisionController[] _collisionController;
    protected Rigidbody2D          _rigidbody;
    protected IEnemySpawner        _enemySpawner;

    #endregion

    #region Debug Data

    [Header("Debug Data")]
    public bool InDebug;

    #endregion

    #region Getters

    public Variables.Creatures CreatureType { get { return _creatureType; } }

    #endregion

    #region Main Methods

    public virtual void Init(AIController aiController, Material stencilMaterial, IEnemySpawner spawner)
    {
        _aiController  = aiController;
        // The Rigidbody2D has to be on this GameObject, because movement, bouncing and the eaten
        // pull all read it.
        _rigidbody     = GetComponent<Rigidbody2D>();
        _enemySpawner  = spawner;

        SetUpMaterials(stencilMaterial);
        SetUpCollisions();
        // SetMaximumSpeed keeps the larger value, and the cap field starts at zero, so on the
        // first Init the cap becomes _maximumVelocity.
        SetMaximumSpeed(_maximumVelocity);
    }

    protected void SetUpMaterials(Material stencilMaterial)
    {
        // In debug mode the sprites keep their own materials instead of the stencil material.
        if (InDebug)
            return;

        SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer sprite in spriteRenderers)
            sprite.material = stencilMaterial;
    }

    protected void SetUpCollisions()
    {
        // Each child collision controller receives this enemy through Init. GetEaten later moves
        // these same objects to the Dead layer.
        _collisionController = GetComponentsInChildren<CollisionController>();
        for (int i = 0; i < _collisionController.Length; i++)
            _collisionController[i].Init(this);

        // Every pair of colliders in the hierarchy is told to ignore each other, so parts of one
        // enemy do not collide. With n colliders that is n(n-1)/2 calls, so 4 colliders give 6.
        Collider2D[] myColliders = GetComponentsInChildren<Collider2D>();
        for (int i = 0; i < myColliders.Length - 1; i++)
            for (int j = i + 1; j < myColliders.Length; j++)
                Physics2D.IgnoreCollision(myColliders[i], myColliders[j]);
    }

    #endregion

    #region Tick Methods

    public void Tick(float deltaTime)
    {
        // Once the enemy is eaten or dead, Tick does nothing.
        if (_deathState == Variables.EnemyDeathState.Alive)
            AliveTick(deltaTime);
    }

    public void FixedTick(float fixedDeltaTime)
    {
        if (_deathState == Variables.EnemyDeathState.Alive)
            AliveFixedTick(fixedDeltaTime);
        else
            DeadFixedTick(fixedDeltaTime);
    }

    #endregion

    #region Abstract Tick Methods (Default Behaviour)

    protected virtual void AliveTick(float deltaTime)
    { }

    protected virtual void AliveFixedTick(float fixedDeltaTime)
    { }

    protected virtual void DeadFixedTick(float fixedDeltaTime)
    {
        if(_deathState == Variables.EnemyDeathState.Eaten)
        {
            // If the eater is null or a destroyed Unity object, the enemy bursts at once rather
            // than chasing a missing target.
            if (_entityToFeed == null || _entityToFeed.Equals(null))
                BurstEnemy();
            else
            {
                // The pull speeds up over time. With _eatenAcceleration at 20 and a 0.02 s step,
                // speed rises by 0.4 per tick, so the first step moves 0.008 units and the second
                // 0.016.
                _eatenSpeed += _eatenAcceleration * fixedDeltaTime;

                Vector3 toPosition = _entityToFeed.GetHunterPosition();
                // The transform is moved directly rather than through velocity, which GetEaten has
                // already set to zero.
                _rigidbody.transform.position = Vector3.MoveTowards(_rigidbody.transform.position, toPosition, fixedDeltaTime * _eatenSpeed);

                // MoveTowards returns the target itself once the remaining distance fits within
                // one step, and Unity's Vector3 equality is approximate, so this check does
                // succeed on arrival.
                if (toPosition == _rigidbody.transform.position)
                    BurstEnemy();

            }
        }
    }

    #endregion

    #region Move and Rotation

    protected virtual void CalculateMoveDirection()
    {
        // The base only refreshes the speed cap. Subclasses call it first and then set
        // _moveDirection.
        UpdateMaximumSpeed();
    }

    protected virtual void ApplyMovement(float deltaTime)
    { }

    protected virtual void ApplyRotation()
    { }

    #endregion

    #region Death Handeling

    protected void GetEaten(IFeedable something)
    {
        _entityToFeed = something;
        _deathState   = Variables.EnemyDeathState.Eaten;

        // Only the GameObjects that hold collision controllers change layer, not every collider in
        // the hierarchy.
        for (int i = 0; i < _collisionController.Length; i++)
            _collisionController[i].gameObject.layer = LayerMask.NameToLayer("Dead");

        _rigidbody.velocity = Vector2.zero;
    }

    protected void PlayFeedAudio(Vector3 position)
    {
        // DestroyEnemy always calls this. Big enemies play a flesh-collision sound and small ones
        // a swallow sound.
        if (_isBig)
            _aiController.PlaySFX3D(Variables.SFXTypes.Misc, Variables.SFXActions.CollideFlesh, position);
        else
            _aiController.PlaySFX3D(Variables.SFXTypes.Misc, Variables.SFXActions.Swallow     , position);
    }

    protected virtual void ApplyAnimations(float deltaTime)
    { }

    protected virtual void BurstEnemy()
    {
        // Setting Dead stops DeadFixedTick from pulling the enemy again.
        _deathState = Variables.EnemyDeathState.Dead;
        DestroyEnemy();
    }

    public virtual void DestroyEnemy()
    {
        // Nutrients go to the eater only if it still exists. An enemy destroyed without being
        // eaten gives nothing.
        if (_entityToFeed != null && !_entityToFeed.Equals(null))
            _entityToFeed.GiveNutrients(_nutrients);

        // Audio is skipped when no rigidbody was set.
        if (_rigidbody != null)
            PlayFeedAudio(_rigidbody.transform.position);

        SpawnGibs();
        _aiController.DestroyAI(this, _enemySpawner);
    }

    protected virtual void SpawnGibs()
    { }

    #endregion

    #region Collision Methods

    public void DoCollisionAction(Variables.CollisionAction action, object[] list)
    {
        // Each case casts list[0] to the type its handler expects, so senders must put exactly
        // that type first, or the cast throws. GumpCollision reads no element, and actions with no
        // case here are ignored.
        switch (action)
        {
            case Variables.CollisionAction.HitPlayer       : HitPlayer       ( (Vector3)list[0] );         break;
            case Variables.CollisionAction.FeedAny         : FeedSomething   ( (IFeedable)list[0]);        break;
            case Variables.CollisionAction.DetectPlayer    : DetectingPlayer ( (PlayerReceptor)list[0] );  break;
            case Variables.CollisionAction.UndetectPlayer  : UndetectingPlayer ( (PlayerReceptor)list[0] );  break;
            case Variables.CollisionAction.DetectEnemy     : DetectingEnemy  ( (CollisionController)list[0] );   break;
            case Variables.CollisionAction.UndetectEnemy   : UndetectingEnemy( (CollisionController)list[0] );   break;
            case Variables.CollisionAction.GumpCollision   : GumpCollision();                              break;
            case Variables.CollisionAction.VobbleCollision : VobbleCollision( (Vector3)list[0] );          break;
            case Variables.CollisionAction.AttachAny       : AttachSomething ((IAttachable)list[0]);       break;
            case Variables.CollisionAction.GotTouched      : GotTouched      ( (Vector3)list[0] );         break;
            case Variables.CollisionAction.OrroStuck       : OrroStuck       ( (bool)list[0] );            break;
        }

    }

    protected virtual void HitPlayer(Vector3 direction)
    { }

    /// <summary>
    /// The would-be eater decides, based on this enemy's feed-since stage and creature type. If it
    /// accepts, this enemy enters the eaten state before the eater is told to start eating.
    /// </summary>
    protected void FeedSomething(IFeedable something)
    {
        if (!something.CanEat(_feedSinceState, _creatureType))
            return;

        GetEaten(something);
        something.StartEating();
    }

    protected virtual void DetectingPlayer(PlayerReceptor receptor)
    { }

    protected virtual void UndetectingPlayer(PlayerReceptor receptor)
    { }

    protected virtual void DetectingEnemy(CollisionController enemy)
    { }

    protected virtual void UndetectingEnemy(CollisionController enemy)
    { }

    protected virtual void GumpCollision()
    { }

    protected virtual void VobbleCollision(Vector3 direction)
    { }

    protected virtual void AttachSomething(IAttachable something)
    { }

    protected virtual void GotTouched(Vector3 touchSource)
    { }

    protected virtual void OrroStuck(bool isStuck)
    { }

    #endregion

    #region Speed and Interactions

    protected void SetMaximumSpeed(float newMaxSpeed)
    {
        // This can only raise the cap. With a cap of 30, a force of 50 gives 50, while a force of
        // 20 leaves 30.
        _currentMaximumMoveSpeed = Mathf.Max(_currentMaximumMoveSpeed, newMaxSpeed);
    }

    protected void UpdateMaximumSpeed()
    {
        // If the cap is below _maximumVelocity, it snaps up to that value. If it is above, the cap
        // becomes the smaller of itself and the real speed, times the deceleration percentage, but
        // never less than _maximumVelocity. For example, with a cap of 50, a speed of 40 and a
        // base of 30, the new cap is 40 times the percentage, with a floor of 30.
        if (_currentMaximumMoveSpeed < _maximumVelocity)
            _currentMaximumMoveSpeed = _maximumVelocity;
        else
        if(_currentMaximumMoveSpeed > _maximumVelocity)
        {
            _currentMaximumMoveSpeed = Mathf.Min(_rigidbody.velocity.magnitude, _currentMaximumMoveSpeed) * Variables.GeneralVariables.MAXIMUMSPEEDDECELERATIONPERCENTAGE;
            _currentMaximumMoveSpeed = Mathf.Max(_maximumVelocity, _currentMaximumMoveSpeed);
        }
    }

    public Rigidbody2D GetRigidbody2D()
    {
        return _rigidbody;
    }

    public void Bounce(Vector3 source, float force)
    {
        // This sets the velocity to force along the line away from source, then raises the cap so
        // the push is not clamped straight back down.
        Vector2 direction = (_rigidbody.transform.position - source).normalized;
        _rigidbody.velocity = direction * force;
        SetMaximumSpeed(force);
    }

    #endregion

    #region IAttachable Methods

    public void Attach()
    {
    }

    public void Unattach()
    {
    }

    #endregion

    #region IFeedable Methods

    public Variables.Creatures GetCreatureType()
    {
        return _creatureType;
    }

    public virtual bool CanEat(Variables.StageState feedSinceStatge, Variables.Creatures creatureType)
    {
        // By default an enemy will not eat, so FeedSomething from another enemy is always refused
        // unless a subclass overrides this.
        return false;
    }

    public virtual Vector3 GetHunterPosition()
    {
        // The eaten pull in DeadFixedTick heads for this point: the rigidbody position, with z at
        // zero.
        return _rigidbody.position;
    }

    public virtual void GiveNutrients(int nutrients)
    { }

    public virtual void StartEating()
    { }

    #endregion
}
