/*
 * Drives a drifting enemy that chases or flees the player inside a detection radius, and otherwise
 * drifts like a Gump. At Init it decides which of two eye slots show a sucker-eye enemy and which
 * show a plain eye, and it registers each active sucker eye with the AI controller as a separate
 * AI. When it is destroyed, it destroys those active eyes first.
 */
using UnityEngine;

public class GumpSuckerController : EnemyController
{
    #region Gibs
    [Header("Gibs")]
    [SerializeField]
    private ParticleSystem _gumpGibs;
    #endregion

    #region Eyes Data

    [Header("Eye Data")]
    [SerializeField]
    private EnemyController[] _suckerEyes;

    [SerializeField]
    private Transform[]        _basicEyes;

    [SerializeField]
    private float _oneBasicEyePercentage = 0.7f;

    #endregion

    #region Player Detection
    [Header("Player Detection Data")]
    [SerializeField]
    private float _playerDetectionRadius = 12.0f;
    #endregion
    
    public override void Init(AIController aiController, Material stencilMaterial, IEnemySpawner spawner)
    {
        base.Init(aiController, stencilMaterial, spawner);
        SetGumpVelocity();
        SetGumpEyes();
    }

    private void SetGumpEyes()
    {
        bool[] setActiveEyes = new bool [] { true, true };
        // With probability _oneBasicEyePercentage (0.7 by default), one slot, picked 50/50, shows
        // a plain eye; otherwise both show sucker eyes. Both arrays need at least two entries.
        if(Random.Range(0.0f, 1.0f) <= _oneBasicEyePercentage)
        {
            int activeBasicEyeIndex = (Random.Range(0.0f, 1.0f) <= 0.5f) ? 0 : 1;
            setActiveEyes[activeBasicEyeIndex] = false;
        }

        for (int i = 0; i < setActiveEyes.Length; i++)
        {
            _suckerEyes[i].gameObject.SetActive(setActiveEyes[i]);

            if (setActiveEyes[i])
                _aiController.AddNewAI(_suckerEyes[i], null);

            _basicEyes[i].gameObject.SetActive(!setActiveEyes[i]);
        }
    }

    protected override void AliveFixedTick(float fixedDeltaTime)
    {
        CalculateMoveDirection();
        ApplyMovement(fixedDeltaTime);
    }

    #region Move and Rotation Overrides
    protected override void CalculateMoveDirection()
    {
        base.CalculateMoveDirection();
        _moveDirection = _aiController.GetPlayerDirection(transform);

        // The length of the player direction is compared with the radius. Beyond it, the enemy
        // keeps its current drift, starting a new random one if it has stopped.
        if (_moveDirection.magnitude > _playerDetectionRadius)
        {
            if (_rigidbody.velocity == Vector2.zero)
                SetGumpVelocity();

            _moveDirection = _rigidbody.velocity.normalized;
            return;
        }

        _moveDirection.z = 0;
        _moveDirection.Normalize();

        // The enums are compared as ints. When _feedSinceState is at or below the current stage
        // state, the direction is reversed; otherwise it is kept.
        if ((int)_feedSinceState <= (int)_aiController.GetStageState())
            _moveDirection *= -1;
    }

    protected override void ApplyMovement(float deltaTime)
    {
        // Velocity is set outright every tick, so the push from HitPlayer or VobbleCollision lasts
        // only until the next fixed tick.
        _rigidbody.velocity = _moveDirection * _currentMaximumMoveSpeed;
    }

    #endregion

    #region Collision Overrides

    protected override void HitPlayer(Vector3 direction)
    {
        _rigidbody.velocity = -direction.normalized;
    }

    protected override void VobbleCollision(Vector3 direction)
    {
        _rigidbody.velocity = -direction.normalized;
    }

    protected override void SpawnGibs()
    {
        Instantiate(_gumpGibs, transform.position, transform.rotation);
    }

    #endregion

    private void SetGumpVelocity()
    {

        // Same random heading as Gump.
        Vector2 randomDirection = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
        _rigidbody.velocity = randomDirection.normalized * _maximumVelocity;
    }

    public override void DestroyEnemy()
    {
        for (int i = 0; i < _suckerEyes.Length; i++)
        {
            // Missing or inactive eyes are skipped, so only the sucker eyes chosen at Init are
            // destroyed along with the body.
            if (_suckerEyes[i] != null && _suckerEyes[i].gameObject.activeSelf)
                _suckerEyes[i].DestroyEnemy();
        }
        base.DestroyEnemy();
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, _playerDetectionRadius);
    }
}
