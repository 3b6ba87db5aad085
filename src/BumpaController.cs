/*
 * Drives an enemy that travels along the AI controller's waypoint graph. It starts from the
 * waypoint closest to where it spawned. Each physics tick it picks a steering direction,
 * accelerates along it under the speed cap and turns toward it. Once it is within the threshold of
 * its current waypoint, it moves on to the neighbour that best matches its facing, so its route
 * keeps going the way it already points.
 */
using UnityEngine;

public class BumpaController : EnemyController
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

        // The target changes only on arrival; if there is no neighbour, it keeps the same waypoint
        // and keeps closing on it.
        if((_currentWayPoint.transform.position - transform.position).magnitude <= _wayPointDistanceThreshold)
        {
            AIWayPoint bestNeighbour = _currentWayPoint.GetBestNeighbourInDirection(transform.right);

            if (bestNeighbour != null)
                _currentWayPoint = bestNeighbour;
        }

        Vector3 destination   = _currentWayPoint.transform.position;
        // It steers through an intermediate point from the AI controller rather than straight at
        // the waypoint; z is then zeroed so motion stays in the 2D plane.
        Vector3 viaPoint      = _aiController.GetBestPointFromTo(transform.position, destination, 0, out _, out _, out _);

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
