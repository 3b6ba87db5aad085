/*
 * Drives a stationary-minded creature that only moves to get away from the player and from feared
 * creatures. Detection callbacks keep a player reference and a list of feared transforms; each
 * physics tick prunes destroyed entries, accelerates away from the summed threat direction, clamps
 * speed and sets the panic flag. Init must run first: it creates the list, takes its sprite from
 * the AI controller and gives the animator a random idle offset.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;

public class NotyController : EnemyController
{
    [Header("Animation Data")]
    [SerializeField] 
    private Animator _animator;

    private PlayerReceptor _playerReceptor;
    private List<Transform> _detectionList;

    public override void Init(AIController aiController, Material stencilMaterial, IEnemySpawner spawner)
    {
        base.Init(aiController, stencilMaterial, spawner);

        _detectionList = new List<Transform>();

        GetComponent<SpriteRenderer>().sprite = _aiController.GetNotySprite();

        // Each instance gets its own random value between 0 and 1.
        _animator.SetFloat("IdleOffset", Random.Range(0f,1f));
    }

    protected override void AliveFixedTick(float fixedDeltaTime)
    {
        UpdateDetectionListFromNulls();

        CalculateMoveDirection();
        ApplyMovement(fixedDeltaTime);
        ApplyRotation();
        ApplyAnimations(fixedDeltaTime);
    }

    protected override void CalculateMoveDirection()
    {
        // The base step runs but its result is overwritten on the next line.
        base.CalculateMoveDirection();

        // With no threats this is zero, so movement adds no acceleration and only clamps speed.
        _moveDirection = -GetSurroundingsDirection();

        _moveDirection.z = 0;
        _moveDirection.Normalize();
    }

    protected override void ApplyMovement(float deltaTime)
    {
        // Only x and y are kept; velocity is then limited to the current maximum speed.
        Vector2 totalForce = _moveDirection.normalized * _acceleration;

        _rigidbody.velocity += totalForce * deltaTime;
        _rigidbody.velocity = Vector3.ClampMagnitude(_rigidbody.velocity, _currentMaximumMoveSpeed);
    }
    protected override void ApplyRotation()
    {
        //Stay stinko
    }

    protected override void ApplyAnimations(float deltaTime)
    {
        // Panic reflects feared creatures only; a detected player alone does not set it.
        _animator.SetBool("InPanic", (_detectionList.Count > 0));      
    }

    /// <summary>
    /// Adds unit vectors toward the player and each feared creature; opposite threats cancel.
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
        // Backward iteration keeps indices valid as destroyed transforms, which compare equal to
        // null, are removed.
        for(int i = _detectionList.Count-1; i >= 0; i--)
        {
            if(_detectionList[i] == null)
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
        // Only the same receptor clears the reference.
        if(_playerReceptor == playerReceptor)
        {
            _playerReceptor = null;
        }
    }

    protected override void DetectingEnemy(CollisionController collisionController)
    {
        // The type bitmask filters for feared creatures and Contains prevents duplicate entries.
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
