/*
 * Moves a small creature that flees when the detected player's type matches what it fears, or when
 * any feared creature is in range; otherwise it alternates between idling and short random moves.
 * Detection callbacks maintain _playerReceptor and _detectionList, and each physics step turns
 * them into a direction away from threats. That direction passes through the AI controller's
 * escape routine before ApplyMovement and ApplyRotation use it. When destroyed, it plays a sound,
 * runs the base destruction and reports the sibling as eaten.
 */
using System.Collections.Generic;
using UnityEngine;
using Variables;

public class SiblingsController : EnemyController
{
    //--Variables

    [Header("Animation Data")]
    [SerializeField] private Animator _animator = null;

    [Header("Random Movement Data")]
    [SerializeField] private float _minimumRandomIdleTime = 1f;
    [SerializeField] private float _maximumRandomIdleTime = 5f;
    [SerializeField] private float _minimumRandomMovementTime = 0.5f;
    [SerializeField] private float _maximumRandomMovementTime = 1f;
    /// <summary>
    /// Shared countdown for the idle and move phases; _isRandomMoving tells which phase is running.
    /// </summary>
    private float _movementCounter = 0;
    private bool _isRandomMoving = false;
    private Vector3 _randomMoveDirection = Vector3.zero;

    /// <summary>
    /// Set to 1 or -1 in Init and passed by ref, so GetEscapeDirection can change it between calls.
    /// </summary>
    private float _fleeSideDirection = 0;

    private PlayerReceptor _playerReceptor = null;

    /// <summary>
    /// Transforms of feared creatures in range; destroyed ones are pruned at the start of each
    /// step.
    /// </summary>
    private List<Transform> _detectionList = null;

    //--Methods

    public override void Init(AIController aiController, Material stencilMaterial, IEnemySpawner spawner)
    {
        base.Init(aiController, stencilMaterial, spawner);

        _detectionList = new List<Transform>();

        _movementCounter = Random.Range(_minimumRandomIdleTime, _maximumRandomIdleTime);
        _fleeSideDirection = Random.Range(0, 2) > 0 ? 1 : -1;
    }

    protected override void AliveFixedTick(float fixedDeltaTime)
    {
        // Pruning comes first because GetSurroundingsDirection reads every listed position.
        UpdateDetectionListFromNulls();
        CalculateMoveDirection(fixedDeltaTime);
        ApplyMovement(fixedDeltaTime);
        ApplyRotation();
        ApplyAnimations(fixedDeltaTime);
    }

    protected override void ApplyAnimations(float deltaTime)
    {
        // Speed as a fraction of the maximum; with a maximum of 5, anything above 0.5 counts as
        // moving.
        float normalizedSpeed = _rigidbody.velocity.magnitude / _maximumVelocity;

        _animator.SetBool("IsMoving", (normalizedSpeed > 0.1f));
    }

    protected void CalculateMoveDirection(float fixedDeltaTime)
    {
        // The base result in _moveDirection is overwritten by both branches below.
        CalculateMoveDirection();

        //Use fleeing direction if we are detecting the player or an enemy
        if ((_playerReceptor != null && (_playerReceptor.GetPlayerType() & _creatureFears) != 0) || _detectionList.Count > 0)
        {
            // The surroundings vector points toward the threats, so it is negated to flee from
            // them.
            _moveDirection = _aiController.GetEscapeDirection(transform.position, -GetSurroundingsDirection(), ref _fleeSideDirection);
        }
        //If we dont see anything, just wonder around or rest for a bit
        else
        {
            _movementCounter -= fixedDeltaTime;

            if (_movementCounter <= 0f)
            {
                // Each expiry flips the phase: an idle of 1 to 5 seconds is followed by a move of
                // 0.5 to 1 second with the defaults.
                _isRandomMoving = !_isRandomMoving;

                //If we weren't moving, get a random movement, then update the movementCounter
                if (_isRandomMoving)
                {
                    //Add some random variation
                    _movementCounter = Random.Range(_minimumRandomMovementTime, _maximumRandomMovementTime);
                    _randomMoveDirection = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0);
                    _randomMoveDirection.Normalize();
                    // The random heading also goes through the escape routine.
                    _randomMoveDirection = _aiController.GetEscapeDirection(transform.position, _randomMoveDirection, ref _fleeSideDirection);
                }
                else
                {
                    _movementCounter = Random.Range(_minimumRandomIdleTime, _maximumRandomIdleTime);
                    _randomMoveDirection = Vector3.zero;
                }
            }

            _moveDirection = _randomMoveDirection;
        }

        //Dont move vertically
        _moveDirection.z = 0f;
        // Normalizing a zero vector leaves it zero, so idling adds no acceleration.
        _moveDirection.Normalize();
    }

    protected override void ApplyMovement(float deltaTime)
    {
        //Calculate velocity
        Vector2 velocity = (_moveDirection.normalized * _acceleration);

        //Apply velocity
        _rigidbody.velocity += velocity * deltaTime;
        _rigidbody.velocity = Vector3.ClampMagnitude(_rigidbody.velocity, _currentMaximumMoveSpeed);
    }

    protected override void ApplyRotation()
    {
        if (_moveDirection == Vector3.zero)
        {
            return;
        }

        // The right axis turns toward the opposite of travel by _rotationLerpSpeed per call.
        transform.right = Vector3.Lerp(transform.right, -_moveDirection, _rotationLerpSpeed);
    }

    /// <summary>
    /// Returns a sum of unit vectors, so each threat weighs the same at any distance, and threats
    /// on opposite sides can cancel.
    /// </summary>
    private Vector3 GetSurroundingsDirection()
    {
        Vector3 direction = Vector3.zero;

        //If its detecting the player, and the player type is something the creature is afraid of, then add the player direction
        if (_playerReceptor != null && (_playerReceptor.GetPlayerType() & _creatureFears) != 0)
        {
            direction = (_playerReceptor.transform.position - transform.position).normalized;
        }

        int detectionCount = _detectionList.Count;

        for (int i = 0; i < detectionCount; i++)
        {
            direction += (_detectionList[i].position - transform.position).normalized;
        }

        return direction;
    }

    private void UpdateDetectionListFromNulls()
    {
        // Iterating backwards keeps RemoveAt from skipping the element that follows a removed one.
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
        _playerReceptor = playerReceptor;
    }

    protected override void UndetectingPlayer(PlayerReceptor playerReceptor)
    {
        // Only the receptor that is currently held is cleared.
        if (_playerReceptor == playerReceptor)
        {
            _playerReceptor = null;
        }
    }

    protected override void DetectingEnemy(CollisionController collisionController)
    {
        // The Contains check keeps each threat listed only once.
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

    /// <summary>
    /// If this gets destroyed, we need to send the information of who destroyed it
    /// </summary>
    public override void DestroyEnemy()
    {
        // The sound plays at the current position before the base destruction runs.
        _aiController.PlaySFX3D(SFXTypes.Misc, SFXActions.RegenFlesh, transform.position);
        base.DestroyEnemy();

        //If the enemy gets destroyed, it counts as the player eating the fleshlings
        _aiController.SiblingEaten(true);
    }
}
