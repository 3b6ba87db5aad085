/*
 * Drives an enemy that patrols the AI controller's waypoint graph, starting at the waypoint
 * nearest its spawn point. Each physics tick it works out a steering direction, adds acceleration
 * along it while clamped to the speed cap, and eases its facing toward it. When it comes within
 * the threshold of its waypoint, it switches to the neighbour that best matches its current
 * facing.
 */
using UnityEngine;

public class HashaController : EnemyController
{
    #region Thresholds

    [Header("Thresholds Data")]

    [SerializeField]
    private float _wayPointDistanceThreshold = 2.0f;

    #endregion

    private AIWayPoint _currentWayPoint;

    public override void Init(AIController aiController, Material stencilMaterial, IEnemySpawner spawner)
    {
        base.Init(aiController, stencilMaterial, spawner);
        _currentWayPoint = _aiController.GetClosestWayPoint(transform.position);
    }

    protected override void AliveFixedTick(float fixedDeltaTime)
    {
        CalculateMoveDirection();
        ApplyMovement(fixedDeltaTime);
        ApplyRotation();
    }

    #region Move and Rotation Overrides
    protected override void CalculateMoveDirection()
    {
        base.CalculateMoveDirection();

        // The waypoint changes only within the threshold. Without a neighbour, the enemy keeps
        // heading for the current one.
        if ((_currentWayPoint.transform.position - transform.position).magnitude <= _wayPointDistanceThreshold)
        {
            AIWayPoint bestNeighbour = _currentWayPoint.GetBestNeighbourInDirection(transform.right);

            if (bestNeighbour != null)
                _currentWayPoint = bestNeighbour;
        }

        Vector3 destination = _currentWayPoint.transform.position;
        // It aims at an intermediate point from the AI controller instead of directly at the
        // waypoint, and zeroing z keeps the direction flat in 2D.
        Vector3 viaPoint = _aiController.GetBestPointFromTo(transform.position, destination, 0, out _, out _, out _);

        _moveDirection = viaPoint - transform.position;
        _moveDirection.z = 0.0f;
        _moveDirection.Normalize();


    }

    protected override void ApplyMovement(float deltaTime)
    {
        Vector2 newMovementForce = (Vector2)_moveDirection.normalized * _acceleration;
        _rigidbody.velocity += newMovementForce * deltaTime;

        _rigidbody.velocity = Vector3.ClampMagnitude(_rigidbody.velocity, _currentMaximumMoveSpeed);
    }

    protected override void ApplyRotation()
    {
        if (_moveDirection == Vector3.zero)
            return;

        transform.right = Vector3.Lerp(transform.right, _moveDirection, _rotationLerpSpeed);
    }

    #endregion
}
