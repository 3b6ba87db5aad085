/*
 * Drives a wandering creature that flees from the player and from feared creatures. Detection
 * callbacks fill a player reference and a list of feared transforms. Each physics tick drops
 * destroyed entries, picks a move direction, accelerates and clamps velocity, turns toward travel
 * and updates the animator. With no threat it alternates idle and short random walks on a
 * countdown; with a threat it asks the AI controller for an escape direction. Init must run before
 * any tick, since it creates the list and seeds the blink, phase and flee-side values.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;

public class NootyController : EnemyController
{
    [Header("Animation Data")]
    [SerializeField]
    private Animator _animator;
    [SerializeField] private float _minimumBlinkTime = 1;
    [SerializeField] private float _maximumBlinkTime = 5;
    /// <summary>
    /// Seconds until the next blink trigger, counted down in fixed ticks.
    /// </summary>
    private float _blinkCounter;
    /// <summary>
    /// Seconds left in the current idle or random-move phase.
    /// </summary>
    private float _movementCounter;
    private bool _isRandomMoving;
    /// <summary>
    /// Always 1 or -1, passed by reference into every escape-direction query.
    /// </summary>
    private float _fleeSideDirection;
    [Header("Random Movement Data")]
    [SerializeField] private float _minimumRandomIdleTime = 1;
    [SerializeField] private float _maximumRandomIdleTime = 5;
    [SerializeField] private float _minimumRandomMovementTime = 0.5f;
    [SerializeField] private float _maximumRandomMovementTime = 1f;
    private Vector3 _randomMoveDirection = Vector3.zero;

    private PlayerReceptor           _playerReceptor;
    private List<Transform>          _detectionList;

    public override void Init(AIController aiController, Material stencilMaterial, IEnemySpawner spawner)
    {
        base.Init(aiController, stencilMaterial, spawner);

        _detectionList = new List<Transform>();

        _blinkCounter = UnityEngine.Random.Range(_minimumBlinkTime, _maximumBlinkTime);
        _movementCounter = UnityEngine.Random.Range(_minimumRandomIdleTime, _maximumRandomIdleTime);
        // Random.Range with int bounds excludes the upper bound, so this yields 0 or 1, which maps
        // to -1 or 1.
        _fleeSideDirection = UnityEngine.Random.Range(0, 2) > 0 ? 1 : -1;
    }

    protected override void AliveFixedTick(float fixedDeltaTime)
    {
        // Pruning runs first so the direction and animation steps never read a destroyed
        // transform.
        UpdateDetectionListFromNulls();

        CalculateMoveDirection(fixedDeltaTime);
        ApplyMovement(fixedDeltaTime);
        ApplyRotation();
        ApplyAnimations(fixedDeltaTime);
    }

    protected override void ApplyAnimations(float deltaTime)
    {
        _blinkCounter -= deltaTime;
        if(_blinkCounter <= 0)
        {
            _animator.SetTrigger("Blink");
            _blinkCounter = UnityEngine.Random.Range(_minimumBlinkTime, _maximumBlinkTime);
        }
        // Surprised is true while the player or any feared creature is tracked.
        _animator.SetBool("Surprised", _detectionList.Count > 0 || _playerReceptor != null);

        // For example, a speed of 2 with _maximumVelocity 4 gives 0.5.
        float speedPercent = _rigidbody.velocity.magnitude / _maximumVelocity;
        _animator.SetFloat("Speed", speedPercent);
    }

    protected void CalculateMoveDirection(float fixedDeltaTime)
    {
        // The base direction step runs first, and the branches below then overwrite
        // _moveDirection.
        CalculateMoveDirection();

        if (_playerReceptor != null || _detectionList.Count > 0)
        {
            // The summed threat vector is negated so the query starts from the direction away from
            // threats.
            _moveDirection = _aiController.GetEscapeDirection(transform.position, -GetSurroundingsDirection(), ref _fleeSideDirection);
        }
        else
        {
            _movementCounter -= fixedDeltaTime;

            if(_movementCounter <= 0)
            {
                // Each expiry flips the phase, so idle and movement periods alternate.
                _isRandomMoving = !_isRandomMoving;
                
                if (_isRandomMoving)
                {
                    _movementCounter = UnityEngine.Random.Range(_minimumRandomMovementTime, _maximumRandomMovementTime);
                    
                    _randomMoveDirection = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f),0);
                    _randomMoveDirection.Normalize();
                    // The random heading also goes through the escape query, using the same flee
                    // side.
                    _randomMoveDirection = _aiController.GetEscapeDirection(transform.position, _randomMoveDirection, ref _fleeSideDirection);
                }
                else
                {
                    _movementCounter = UnityEngine.Random.Range(_minimumRandomIdleTime, _maximumRandomIdleTime);
                    _randomMoveDirection = Vector3.zero;

                }
            }
            // During idle this is zero, so no acceleration is added and the creature only coasts.
            _moveDirection = _randomMoveDirection;
           
        }
       
     
        // Zeroing z keeps motion planar; normalizing a zero vector leaves it zero.
        _moveDirection.z = 0;
        _moveDirection.Normalize();
    }

    protected override void ApplyMovement(float deltaTime)
    {
        // Only x and y survive the Vector2 conversion. With _acceleration 10 and a 0.02 s tick,
        // velocity grows by 0.2 per tick.
        Vector2 totalForce = _moveDirection.normalized * _acceleration;

        _rigidbody.velocity += totalForce * deltaTime;
        _rigidbody.velocity = Vector3.ClampMagnitude(_rigidbody.velocity, _currentMaximumMoveSpeed);
    }
    protected override void ApplyRotation()
    {
        // Returning on zero keeps the last facing instead of lerping toward a zero axis.
        if (_moveDirection == Vector3.zero)
        {
            return;
        }

        // The right axis turns toward the opposite of travel, by a fixed fraction each tick
        // regardless of tick length.
        transform.right = Vector3.Lerp(transform.right, -_moveDirection, _rotationLerpSpeed);
    }

    /// <summary>
    /// Sums unit vectors toward each threat without normalizing: threats east and north give
    /// (1,1,0), and two opposite threats cancel to zero.
    /// </summary>
    private Vector3 GetSurroundingsDirection()
    {
        Vector3 direction = _playerReceptor == null ? Vector3.zero : (_playerReceptor.transform.position - this.transform.position).normalized;

        for (int i = 0; i < _detectionList.Count; i++)
        {
            direction += (_detectionList[i].position - this.transform.position).normalized;
        }

        return direction;
    }

    private void UpdateDetectionListFromNulls()
    {
        // Iterating backwards keeps indices valid while removing, and destroyed Unity objects
        // compare equal to null.
        for (int i = _detectionList.Count - 1; i >= 0; i--)
        {
            if (_detectionList[i] == null)
            {
                _detectionList.RemoveAt(i);
            }
        }
    }

    protected override void DetectingPlayer(PlayerReceptor playerReceptor)
    {
        // A newly detected player replaces any earlier one.
        _playerReceptor = playerReceptor;
    }

    protected override void UndetectingPlayer(PlayerReceptor playerReceptor)
    {
        // Only the tracked receptor clears the reference, so a different receptor leaving has no
        // effect.
        if (_playerReceptor == playerReceptor)
        {
            _playerReceptor = null;
        }
    }

    protected override void DetectingEnemy(CollisionController collisionController)
    {
        // Only creatures whose type bits overlap _creatureFears are tracked, and a transform is
        // never added twice.
        if ((collisionController.CreatureType & _creatureFears) != 0 && !_detectionList.Contains(collisionController.transform))
        {
            _detectionList.Add(collisionController.transform);
        }
    }

    protected override void UndetectingEnemy(CollisionController collisionController)
    {
        if ((collisionController.CreatureType & _creatureFears) != 0 && _detectionList.Contains(collisionController.transform))
        {
            _detectionList.Remove(collisionController.transform);
        }
    }
}
