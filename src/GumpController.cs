/*
 * Drives a drifting enemy that moves in a straight line at its speed cap. It takes a new random
 * heading whenever its velocity falls to exactly zero. Hitting the player or a Vobble sets its
 * velocity to a unit vector pointing back from the contact, which the next movement step scales up
 * to full speed, and plays a puff animation. It blinks at random intervals and leaves a gib
 * particle effect when destroyed.
 */
using UnityEngine;

public class GumpController : EnemyController
{
    #region Gibs
    [Header("Gibs")]
    [SerializeField]
    private ParticleSystem _gumpGibs;
    #endregion

    #region Animation Data

    [Header("Animation Data")]

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private float _minimumBlinkTime = 2.0f, _maximumBlinkTime = 6.0f;

    private float _blinkCounter;
    #endregion

    public override void Init(AIController aiController, Material stencilMaterial, IEnemySpawner spawner)
    {
        base.Init(aiController, stencilMaterial, spawner);
        SetGumpVelocity();
    }

    protected override void AliveFixedTick(float fixedDeltaTime)
    {
        CalculateMoveDirection();
        ApplyMovement(fixedDeltaTime);
        ApplyAnimations(fixedDeltaTime);
    }

    #region Move and Rotation Overrides
    protected override void CalculateMoveDirection()
    {
        base.CalculateMoveDirection();

        if (_rigidbody.velocity == Vector2.zero)
            SetGumpVelocity();
    }

    protected override void ApplyMovement(float deltaTime)
    {
        // This keeps the direction but forces the speed to the cap every tick. A zero velocity
        // stays zero, which is why CalculateMoveDirection picks a new heading first.
        _rigidbody.velocity = _rigidbody.velocity.normalized * _currentMaximumMoveSpeed;
    }

    #endregion

    #region Animation Overrides

    protected override void ApplyAnimations(float deltaTime)
    {
        _blinkCounter -= deltaTime;
        if(_blinkCounter <= 0.0f)
        {
            _animator.SetTrigger("Blink");
            // The next blink is set a random time between the minimum and maximum, 2 to 6 seconds
            // by default, counted down by the fixed step.
            _blinkCounter = Random.Range(_minimumBlinkTime, _maximumBlinkTime);
        }

    }

    #endregion

    #region Collision Overrides

    protected override void HitPlayer(Vector3 direction)
    {
        _rigidbody.velocity = -direction.normalized;
        _animator.SetTrigger("Puff");
        _aiController.PlaySFX3D(Variables.SFXTypes.Gump, Variables.SFXActions.Attack, transform.position);
    }

    protected override void VobbleCollision(Vector3 direction)
    {
        _rigidbody.velocity = -direction.normalized;
        _animator.SetTrigger("Puff");
    }

    protected override void SpawnGibs()
    {
        Instantiate(_gumpGibs, transform.position, transform.rotation);
    }

    #endregion

    private void SetGumpVelocity()
    {

        // Both components lie in [-1,1], so the heading can point any way.
        Vector2 randomDirection = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
        _rigidbody.velocity     = randomDirection.normalized * _maximumVelocity;
    }
}
