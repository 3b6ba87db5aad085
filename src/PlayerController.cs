/*
 * Drives the player creature: it reads mouse or touch input each frame and turns it into steering
 * or a short dash that costs stamina, then applies the result to a Rigidbody2D in the physics
 * step. A GameManager runs it by calling Init once, then Tick every frame and FixedTick every
 * physics step, and supplies the stage, sounds and UI updates. Hits arrive through PlayerReceptor
 * and start a danger and invincibility timer that tints the shadow, shrinks the view and can end
 * in death. Feeding adds nutrients that push the stage forward, and every change of view size goes
 * through one coroutine.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class PlayerController : MonoBehaviour, IAttachable, IFeedable
{
    #region --- Reference Data ---

    /// <summary>
    /// Set by Init. Tick, feeding, hits and collisions all read stageState through it, so none of
    /// them may run before Init.
    /// </summary>
    private GameManager _gameManager;
    private Rigidbody2D _rigidbody;
    private Animator _animator;

    #endregion

    #region --- Runtime Variables ---

    [Header("Mouse Action Data")]
    [SerializeField] private float _maximumStamina = 100;
    [SerializeField] private float _dashStaminaCost = 100;
    [SerializeField] private float _staminaCoolDownTime = 3;
    [SerializeField] private float _staminaIdleCountdownTime = 1;
    [SerializeField] private float _staminaIdleRecoveryTime = 3;
    /// <summary>
    /// Share of maximum stamina given back per meal: 0.1 of 100 restores 10.
    /// </summary>
    [SerializeField] private float _nutrientsStaminaRecoveryPercentage = 0.1f;

    [Header("Movement Data")]
    [SerializeField] private float _maximumMoveSpeed = 5;
    /// <summary>
    /// Steering acceleration is lerped between these two values by the cursor's distance relative
    /// to _maximumDistanceFromPlayer.
    /// </summary>
    [SerializeField] private float _minimumMoveAcceleration = 10;
    [SerializeField] private float _maximumMoveAcceleration = 30;
    [SerializeField] private float _maximumDistanceFromPlayer = 10;

    [Header("Dash Data")]
    [SerializeField] private float _dashSpeed = 25;
    /// <summary>
    /// Share of the dash speed kept after striking something: 25 × 0.2 leaves a bounce of 5.
    /// </summary>
    [SerializeField] private float _dashBouncePercentage = 0.2f;
    [SerializeField] private float _dashStopSpeed = 3;
    /// <summary>
    /// Used in place of _dashSpeed whenever anything is attached.
    /// </summary>
    [SerializeField] private float _dashAttachSpeed = 5;
    [SerializeField] private float _dashTime = 0.2f;

    [Header("Health Data")]
    [SerializeField] private int _maximumHitPoints = 3;
    [SerializeField] private float _dangerInvincibilityTime = 1;
    [SerializeField] private float _dangerCooldownTime = 4;
    [SerializeField] private Color _shadowDarkColor = Color.black;
    [SerializeField] private Color _shadowHurtColor = Color.red;
    [SerializeField] private Color _shadowInvincibleColor = Color.red;

    private bool _isMovementActive;
    /// <summary>
    /// Set when stamina reaches zero. While it is true, stamina refills on its own clock and dash
    /// attempts are refused.
    /// </summary>
    private bool _isStanimaInCooldown;
    private float _playerStamina;
    /// <summary>
    /// Seconds left before idle recovery begins. Each dash and each release of the left button
    /// restarts it.
    /// </summary>
    private float _staminaIdleCountdown;

    /// <summary>
    /// The speed cap actually applied. Bounces and hits raise it, and UpdateMaximumSpeed decays it
    /// back to _maximumMoveSpeed.
    /// </summary>
    private float _currentMaximumMoveSpeed;

    private float _usedDashSpeed;
    private Vector3 dashDirection;
    private float _dashCounter;
    private bool _onDash;

    [Header("Player Receptor")]
    [SerializeField] private PlayerReceptor _playerReceptor;

    /// <summary>
    /// One timer serves both phases: it counts down invincibility first, then the danger period,
    /// carrying any overshoot from one to the other.
    /// </summary>
    private float _dangerCounter;
    private bool _isInvincible;
    private bool _isInDanger;
    private bool _isPlayerDead;

    public int PlayerHitPoints { get; private set; }
    public Variables.Creatures PlayerType { get; private set; }

    private int _nutrients;
    private int _playerCurrentCellStage;

    [Header("FOV Data")]
    [SerializeField] private FieldOfView _fieldOfView;
    [SerializeField] private Transform _sphereWallMask;
    [SerializeField] private Transform _shadow;
    private Material _shadowMaterial;
    /// <summary>
    /// Guard so that only one ResizePlayerFOV coroutine runs at a time. Later target changes are
    /// picked up by the loop that is already running.
    /// </summary>
    private bool _isChangingStage;
    private float _fovSizeChangeSpeed = 5;
    private float _fovSizeMultiplierChangeSpeed = 2;
    /// <summary>
    /// Current base view size. Its product with _multiplierFOVSize gives the view radius.
    /// </summary>
    private float _FOVSize;
    private float _targetFOVSize;
    private float _multiplierFOVSize;
    private float _targetMultiplierFOVSize;
    private float _currentFovSizeChangeSpeed;
    /// <summary>
    /// Speed used at start, on death and at the game end. Each finished resize drops back to
    /// _fovSizeChangeSpeed.
    /// </summary>
    private float _fovSizeChangeSpeedFast = 20;

    /// <summary>
    /// Attachment counter. Any value above zero switches dashes to the slower attach speed.
    /// </summary>
    private int _attachedEntities;

    [Header("Inner Movement Data")]
    [SerializeField] private Transform _playerFetusSprite;
    [SerializeField] private Transform _playerEyesSprite;
    private float _currentInnerMovementDistance = 1;

    [Header("Mobile Data")]
    [SerializeField] private float _tapCooldownTime = 0.4f;
    /// <summary>
    /// Time left for a second tap to count as a double tap.
    /// </summary>
    private float _tapCooldownCounter;
    private int _tapCount;

    /// <summary>
    /// Share of stamina left, from 0 to 1: for example, 40 of 100 gives 0.4.
    /// </summary>
    public float DashPercentage => _playerStamina / _maximumStamina;

    #endregion

    #region --- MonoBehaviour ---

    /// <summary>
    /// Order matters here: _gameManager must be set before UpdatePlayerState reads the stage.
    /// </summary>
    public void Init(GameManager gameManager)
    {
        _gameManager = gameManager;

        UpdatePlayerState();

        // _currentMaximumMoveSpeed starts at zero and SetMaximumSpeed only raises it, so this call
        // sets the base cap.
        SetMaximumSpeed(_maximumMoveSpeed);

        int currentStageState = (int)_gameManager.stageState;

        _rigidbody = GetComponent<Rigidbody2D>();

        _animator = GetComponent<Animator>();

        _playerStamina = _maximumStamina;

        _playerReceptor.Init(this);

        PlayerHitPoints = _maximumHitPoints;

        _nutrients = 0;

        _animator.SetInteger("CellStage", currentStageState);
        _playerCurrentCellStage = currentStageState;

        //* Setup FOV Data *//

        _shadowMaterial = _shadow.GetComponent<Renderer>().material;

        _targetMultiplierFOVSize = Variables.PlayerVariables.FOVMULTIPLIERHEALTHY;
        _multiplierFOVSize = _targetMultiplierFOVSize;

        _targetFOVSize = Variables.PlayerVariables.STAGEFOV[currentStageState];
        // The view starts closed, and the resize started below grows it to the stage's size at the
        // fast speed.
        _FOVSize = 0;

        _fieldOfView.viewRadius = _FOVSize * _multiplierFOVSize;
        _sphereWallMask.localScale = new Vector3(_FOVSize * _multiplierFOVSize * 2, _FOVSize * _multiplierFOVSize * 2, 1);
        // The mask is scaled to the diameter, twice the radius, and the shadow sits 20% larger
        // around it.
        _shadow.localScale = _sphereWallMask.localScale * 1.2f;

        _currentFovSizeChangeSpeed = _fovSizeChangeSpeedFast;
        UpdateTargetFOVSize(Variables.PlayerVariables.STAGEFOV[currentStageState]);

        //* Setup Inner Movement Data *//

        _currentInnerMovementDistance = Variables.PlayerVariables.STAGEINNERFETUSMOVEMENT[currentStageState];
    }

    /// <summary>
    /// Cooldowns run before input, so a dash started this frame keeps its full _dashTime. Nothing
    /// runs while the UI reports a pause.
    /// </summary>
    public void Tick(float deltaTime)
    {
        if (UIController.GameIsPaused)
        {
            return;
        }

        // Editor-only shortcut: Space sets nutrients to the next stage's threshold and advances
        // the stage, stopping before Infant.
        if (Application.isEditor && Input.GetKeyDown(KeyCode.Space) && _gameManager.stageState < Variables.StageState.Infant)
        {
            _nutrients = Variables.PlayerVariables.STAGENUTRIENTS[(int)_gameManager.stageState + 1];
            _gameManager.UpdateStageState();
        }
        
        ApplyDashCooldown(deltaTime);
        ApplyStaminaCooldowns(deltaTime);
        
        ApplyDangerCooldown(deltaTime);

        SetMovementInput();
        SetDashInput();

        _animator.SetBool("NoDash", _isStanimaInCooldown);
        _animator.SetBool("Moving", _isMovementActive);
    }

    /// <summary>
    /// While dashing, velocity is forced to the dash vector every step, which overrides steering
    /// and the speed cap. Otherwise steering and the inner sprite drift apply.
    /// </summary>
    public void FixedTick(float fixedDeltaTime)
    {
        if (_onDash)
        {
            _rigidbody.velocity = dashDirection * _usedDashSpeed;
        }
        else
        {
            ApplyMovement(fixedDeltaTime);

            ApplyInnerMovement(fixedDeltaTime);
        }
    }

    #endregion

    //-------------

    #region --- Set Player Input ---

    private void SetMovementInput()
    {
        // Holding the left button keeps steering on. Releasing it turns steering off and restarts
        // the idle stamina countdown.
        if (Input.GetMouseButton(0))
        {
            StartMovementAction();
        }
        else if (Input.GetMouseButtonUp(0))
        {
            EndMovementAction();
        }
    }

    private void SetDashInput()
    {
        // On phones a dash needs a double tap: the first single-finger tap opens a
        // _tapCooldownTime window, and a second tap inside it tries to dash. On other platforms
        // the right mouse button tries at once.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (_tapCooldownCounter > 0)
            {
                // Counts down with Time.deltaTime. When the window runs out, the pending tap is
                // forgotten.
                _tapCooldownCounter -= Time.deltaTime;

                if (_tapCooldownCounter <= 0)
                {
                    _tapCount = 0;
                }
            }

            if (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Began)
            {
                if (_tapCooldownCounter > 0 && _tapCount > 0)
                {
                    _tapCooldownCounter = 0;
                    _tapCount = 0;

                    // A dash needs stamina that is out of cooldown, no dash in progress and at
                    // least one dash cost left. Otherwise a cancel sound plays.
                    if (!_isStanimaInCooldown && !_onDash && _playerStamina >= _dashStaminaCost)
                    {
                        StartDash();
                    }
                    else
                    {
                        _gameManager.PlayPlayerSFX(Variables.PlayerSFXTypes.DashCancel);
                    }
                }
                else
                {
                    _tapCooldownCounter = _tapCooldownTime;
                    _tapCount = _tapCount + 1;
                }
            }
        }
        else if (Input.GetMouseButtonDown(1))
        {
            if (!_isStanimaInCooldown && !_onDash && _playerStamina >= _dashStaminaCost)
            {
                StartDash();
            }
            else
            {
                _gameManager.PlayPlayerSFX(Variables.PlayerSFXTypes.DashCancel);
            }
        }
    }

    private void StartDash()
    {
        _onDash = true;

        _usedDashSpeed = _attachedEntities > 0 ? _dashAttachSpeed : _dashSpeed;
        // Raises the cap only if it was below base, so a higher cap left by an earlier bounce is
        // kept.
        SetMaximumSpeed(_maximumMoveSpeed);

        _dashCounter = _dashTime;

        // The world-space vector from player to cursor is stored in a Vector2, which drops z, so
        // the camera's depth does not bend the direction.
        Vector2 direction = Camera.main.ScreenToWorldPoint(Input.mousePosition) - transform.position;
        dashDirection = direction.normalized;

        RestartIdleCountdown();

        // Stamina at or below zero after paying the cost starts the cooldown, which also pins
        // stamina to exactly zero.
        _playerStamina -= _dashStaminaCost;
        if(_playerStamina <= 0)
        {
            StartStaminaCooldown();
        }

        _gameManager.PlayPlayerSFX(Variables.PlayerSFXTypes.Dash);
    }

    private void EndDash()
    {
        _onDash = false;

        // Leaves a slow drift along the dash direction instead of a dead stop.
        _rigidbody.velocity = dashDirection * _dashStopSpeed;
    }

    private void StartMovementAction()
    {
        _isMovementActive = true;
    }

    private void EndMovementAction()
    {
        _isMovementActive = false;
        RestartIdleCountdown();
    }

    #endregion

    //------------------

    #region --- Apply Player Movement ---

    private void ApplyMovement(float deltaTime)
    {
        // Decays a raised cap first, so the clamp below uses this step's value.
        UpdateMaximumSpeed();

        Vector2 moveDirection = Vector2.zero;

        if (_isMovementActive)
        {
            Vector2 direction = Camera.main.ScreenToWorldPoint(Input.mousePosition) - transform.position;
            // Acceleration grows with cursor distance. With the defaults, a cursor 5 units away
            // gives t = 0.5 and 20 units/s². Lerp clamps t, so 10 units or more gives 30.
            moveDirection = direction.normalized * Mathf.Lerp(_minimumMoveAcceleration, _maximumMoveAcceleration, direction.magnitude / _maximumDistanceFromPlayer);
        }
        
        _rigidbody.velocity += moveDirection * deltaTime;

        if (!_onDash)
        {
            _rigidbody.velocity = Vector2.ClampMagnitude(_rigidbody.velocity, _currentMaximumMoveSpeed);
        }
    }

    private void ApplyInnerMovement(float deltaTime)
    {
        // Velocity is turned into the sprite's local space, so the offset follows the sprite's
        // rotation.
        Vector3 localInnerMovement = _rigidbody.velocity;

        // Below 60% of base top speed (3 with the defaults) the target offset is zero, and the
        // inner sprite eases back to the centre.
        if (localInnerMovement.magnitude <= _maximumMoveSpeed * 0.6f)
        {
            localInnerMovement = Vector3.zero;
        }

        localInnerMovement = _playerFetusSprite.InverseTransformDirection(localInnerMovement);

        // Moves 5% of the way each step toward a point opposite the motion, at a distance set per
        // stage. The eyes copy the result.
        _playerFetusSprite.localPosition = Vector3.Lerp(_playerFetusSprite.localPosition, -localInnerMovement.normalized * _currentInnerMovementDistance, 0.05f);
        _playerEyesSprite.localPosition = _playerFetusSprite.localPosition;
    }

    private void ApplyRotation(float fixedDeltaTime) { }

    private void ApplyStaminaCooldowns(float deltaTime)
    {
        // During cooldown, stamina refills in _staminaCoolDownTime seconds (100/3 per second with
        // the defaults), then leaves cooldown with a recharge sound.
        if (_isStanimaInCooldown)
        {
            _playerStamina += _maximumStamina * (1.0f / _staminaCoolDownTime) * deltaTime;

            if (_playerStamina >= _maximumStamina)
            {
                EndStaminaCooldown(playSound: true);
            }
        }
        else
        {
            // Outside cooldown, the refill starts only once the idle countdown reaches zero, and
            // it is capped at the maximum.
            if (_staminaIdleCountdown <= 0)
            {
                _playerStamina += _maximumStamina * (1.0f / _staminaIdleRecoveryTime) * deltaTime;

                if (_playerStamina >= _maximumStamina)
                {
                    _playerStamina = _maximumStamina;
                }
            }
            else
            {
                _staminaIdleCountdown -= deltaTime;
            }
        }
    }

    private void RestartIdleCountdown()
    {
        _staminaIdleCountdown = _staminaIdleCountdownTime;
    }

    private void StartStaminaCooldown()
    {
        _gameManager.StartDashCooldown();

        _playerStamina = 0;
        _isStanimaInCooldown = true;
    }

    /// <summary>
    /// ApplyHit also uses this to refill stamina silently and clear any cooldown.
    /// </summary>
    private void EndStaminaCooldown(bool playSound)
    {
        _gameManager.EndDashCooldown();

        _playerStamina = _maximumStamina;
        _isStanimaInCooldown = false;

        if (playSound)
        {
            _gameManager.PlayPlayerSFX(Variables.PlayerSFXTypes.DashRecharge);
        }
    }

    /// <summary>
    /// Adds stamina without touching the cooldown state, capped at the maximum.
    /// </summary>
    private void RecoverStamina(float recover)
    {
        _playerStamina = Mathf.Min(_playerStamina + recover, _maximumStamina);
    }

    /// <summary>
    /// Counts the dash down in frame time. EndDash runs on the first frame the counter reaches
    /// zero.
    /// </summary>
    private void ApplyDashCooldown(float deltaTime)
    {
        if (_onDash)
        {
            _dashCounter -= deltaTime;

            if (_dashCounter <= 0f)
            {
                EndDash();
            }
        }
    }

    private void ApplyDangerCooldown(float deltaTime)
    {
        if (_isInvincible)
        {
            _dangerCounter -= deltaTime;

            // lerpHelper falls from 1 to 0 over the invincibility time, and |sin(3π/2·t)| then
            // runs 1, 0, 1, 0. The shadow therefore flashes between the invincible and hurt
            // colours.
            float lerpHelper = _dangerCounter / _dangerInvincibilityTime;
            lerpHelper = Mathf.Abs(Mathf.Sin((Mathf.PI / 2) * (lerpHelper * 3)));
            _shadowMaterial.color = Color.Lerp(_shadowHurtColor, _shadowInvincibleColor, lerpHelper);

            if (_dangerCounter <= 0f)
            {
                _isInvincible = false;
                // Adding instead of assigning keeps the overshoot, so invincibility plus danger
                // lasts exactly their summed times.
                _dangerCounter += _dangerCooldownTime;
            }
        }
        else if (_isInDanger)
        {
            _dangerCounter -= deltaTime;

            if (_dangerCounter <= 0f)
            {
                _isInDanger = false;

                UpdateTargetMultiplierFOVSize(Variables.PlayerVariables.FOVMULTIPLIERHEALTHY);
            }

            // The shadow fades from hurt toward dark as the danger time runs out.
            _shadowMaterial.color = Color.Lerp(_shadowDarkColor, _shadowHurtColor, _dangerCounter / _dangerCooldownTime);
        }
    }

    //-------------------
    #endregion

    #region --- Player Interactions ---

    public bool ApplyHit(Vector3 hitSource, Variables.StageState applyUntilState, float hitForce, bool dealsDamage = true)
    {
        // Hits apply only up to the given stage. Later stages return false and nothing changes.
        if (_gameManager.stageState > applyUntilState)
            return false;

        // A hit first refills stamina and ends any cooldown, then knocks the player back. Damage
        // is optional.
        EndStaminaCooldown(playSound: false);
        Bounce(hitSource, hitForce);
        if (dealsDamage)
            Damage();
        return true;
    }

    /// <summary>
    /// A hit during invincibility only restarts the invincibility timer. Otherwise death is checked
    /// before _isInDanger is set, so the first hit never kills. A hit that lands after
    /// invincibility ends but before the danger period runs out does kill.
    /// </summary>
    private void Damage()
    {
        if (_isInvincible)
        {
            _dangerCounter = _dangerInvincibilityTime;
            _shadowMaterial.color = _shadowInvincibleColor;

            return;
        }

        _isInvincible = true;
        _dangerCounter = _dangerInvincibilityTime;
        _shadowMaterial.color = _shadowInvincibleColor;

        if (_gameManager.stageState < Variables.StageState.Blastocyst)
        {
            _gameManager.PlayPlayerSFX(Variables.PlayerSFXTypes.DamageSmall);
        }
        else
        {
            _gameManager.PlayPlayerSFX(Variables.PlayerSFXTypes.DamageMid);
        }

        TryPlayerDeath();

        if (!_isInDanger)
        {
            _isInDanger = true;

            UpdateTargetMultiplierFOVSize(Variables.PlayerVariables.FOVMULTIPLIERDANGER);
        }
    }

    private void TryPlayerDeath()
    {
        if (!_isInDanger || _isPlayerDead)
            return;

        StartPlayerDeath();
    }

    private void StartPlayerDeath()
    {
        _isPlayerDead = true;

        // Moves the receptor onto the "Dead" layer, starts the death animation and closes the view
        // at the fast speed.
        _playerReceptor.gameObject.layer = LayerMask.NameToLayer("Dead");

        _animator.SetBool("IsAlive", false);
        _animator.SetTrigger("Death");

        _currentFovSizeChangeSpeed = _fovSizeChangeSpeedFast;
        UpdateTargetFOVSize(0);
    }

    private void EndPlayerDeath()
    {
        _gameManager.PlayerIsDead();
    }

    /// <summary>
    /// Only ever raises the cap. Lowering it is left to UpdateMaximumSpeed.
    /// </summary>
    private void SetMaximumSpeed(float newMaxSpeed)
    {
        _currentMaximumMoveSpeed = Mathf.Max(_currentMaximumMoveSpeed, newMaxSpeed);
    }

    private void UpdateMaximumSpeed()
    {
        if (_currentMaximumMoveSpeed <= _maximumMoveSpeed)
            return;

        // Decays the cap toward the current speed. For example, a cap of 12 at speed 8 becomes 8 ×
        // MAXIMUMSPEEDDECELERATIONPERCENTAGE, and it never drops below _maximumMoveSpeed.
        _currentMaximumMoveSpeed = Mathf.Min(_rigidbody.velocity.magnitude, _currentMaximumMoveSpeed) * Variables.GeneralVariables.MAXIMUMSPEEDDECELERATIONPERCENTAGE;
        _currentMaximumMoveSpeed = Mathf.Max(_maximumMoveSpeed, _currentMaximumMoveSpeed);
    }

    public Rigidbody2D GetRigidbody2D() => _rigidbody;

    /// <summary>
    /// Ends any dash first, so FixedTick does not overwrite the knockback. Then it pushes straight
    /// away from the source at the given force and raises the cap to match.
    /// </summary>
    public void Bounce(Vector3 source, float force)
    {
        if (_onDash)
            EndDash();

        Vector2 direction = (transform.position - source).normalized;

        _rigidbody.velocity = direction * force;
        SetMaximumSpeed(force);
    }

    public void Attach()
    {
        _attachedEntities++;
    }

    public void Unattach()
    {
        _attachedEntities--;
    }

    public Variables.Creatures GetCreatureType() => PlayerType;

    public bool CanEat(Variables.StageState feedSinceStatge, Variables.Creatures creatureType)
    {
        //* The player can only feed itself since certain stages *//
        return _gameManager.stageState >= feedSinceStatge;
    }

    public Vector3 GetHunterPosition() => transform.position;

    public void GiveNutrients(int nutrients)
    {
        FeedPlayer(nutrients);
    }

    public void StartEating() { }

    /// <summary>
    /// Nutrients always add up and the eat animation fires. From Infant on, nothing else happens.
    /// </summary>
    public void FeedPlayer(int nutrients)
    {
        _nutrients += nutrients;

        _animator.SetTrigger("Eat");

        if (_gameManager.stageState >= Variables.StageState.Infant)
            return;

        RecoverStamina(_maximumStamina * _nutrientsStaminaRecoveryPercentage);

        int currentState = (int)_gameManager.stageState;
        float nutrientsPercentage;

        // Reaching the next stage's threshold hands off to the manager. Otherwise progress is
        // reported as a share of this stage's range: thresholds 10 and 30 with 20 nutrients give
        // 0.5.
        if (_nutrients >= Variables.PlayerVariables.STAGENUTRIENTS[currentState + 1])
        {
            _gameManager.UpdateStageState();
        }
        else
        {
            nutrientsPercentage = Variables.PlayerVariables.STAGENUTRIENTS[currentState + 1] - Variables.PlayerVariables.STAGENUTRIENTS[currentState];
            // nutrientsPercentage is a float, so this is float division rather than integer
            // division.
            nutrientsPercentage = (_nutrients - Variables.PlayerVariables.STAGENUTRIENTS[currentState]) / nutrientsPercentage;

            _gameManager.SetNutrientsPercentage(nutrientsPercentage, false);
        }
    }

    /// <summary>
    /// Called after the stage changes. It syncs the type, sets nutrients to the new stage's
    /// threshold so progress restarts at zero, and grows the view.
    /// </summary>
    public void EvolvePlayer()
    {
        UpdatePlayerState();

        int currentState = (int)_gameManager.stageState;

        _nutrients = Variables.PlayerVariables.STAGENUTRIENTS[currentState];
        _gameManager.SetNutrientsPercentage(0, true);

        _animator.SetInteger("CellStage", currentState);

        UpdateTargetFOVSize(Variables.PlayerVariables.STAGEFOV[currentState]);
    }

    /// <summary>
    /// Jumps straight to a stage's idle animation. A stage with no listed animation leaves the
    /// animator and nutrients as they were, but the inner-movement distance is still set.
    /// </summary>
    public void DirectEvolve(Variables.StageState stage)
    {
        int newState = (int)stage;
        string animationName = "";

        switch (stage)
        {
            case Variables.StageState.FourCell:
                animationName = "Player_4Cell_Idle";
                break;
            case Variables.StageState.Morula:
                animationName = "Player_Morula_Idle";
                break;
            case Variables.StageState.Blastocyst:
                animationName = "Player_Blastocyst_Idle";
                break;
            case Variables.StageState.Fetus:
                animationName = "Player_Fetus_Idle";
                break;
            case Variables.StageState.Infant:
                animationName = "Player_Infant_Idle";
                break;
        }

        if (animationName != "")
        {
            _animator.Play(animationName, 0);

            _nutrients = Variables.PlayerVariables.STAGENUTRIENTS[newState];
        }

        _currentInnerMovementDistance = Variables.PlayerVariables.STAGEINNERFETUSMOVEMENT[newState];
    }

    /// <summary>
    /// Per-stage reset: hit points are refilled, any danger or invincibility is cleared and the
    /// shadow turns dark.
    /// </summary>
    public void CellStageReached()
    {
        int currentState = (int)_gameManager.stageState;

        _playerCurrentCellStage++;

        PlayerHitPoints = _maximumHitPoints;
        if (_isInDanger)
        {
            _isInDanger = false;

            UpdateTargetMultiplierFOVSize(Variables.PlayerVariables.FOVMULTIPLIERHEALTHY);

            _shadowMaterial.color = _shadowDarkColor;
        }

        if (_isInvincible)
        {
            _isInvincible = false;

            _shadowMaterial.color = _shadowDarkColor;
        }

        _currentInnerMovementDistance = Variables.PlayerVariables.STAGEINNERFETUSMOVEMENT[currentState];
    }

    /// <summary>
    /// If a resize is already running, it reads the new target on its next loop, so only the field
    /// needs to change.
    /// </summary>
    private void UpdateTargetFOVSize(float targetFOVSize)
    {
        _targetFOVSize = targetFOVSize;

        if (!_isChangingStage)
        {
            StartCoroutine(ResizePlayerFOV());
        }
    }

    private void UpdateTargetMultiplierFOVSize(float targetMultiplierFOVSize)
    {
        _targetMultiplierFOVSize = targetMultiplierFOVSize;

        if (!_isChangingStage)
        {
            StartCoroutine(ResizePlayerFOV());
        }
    }

    /// <summary>
    /// Eases the size and the multiplier toward their targets, each at its own rate. MoveTowards
    /// lands exactly on the target, so the loop ends. On finishing, the speed resets to normal, so
    /// a fast speed lasts for one resize only.
    /// </summary>
    private IEnumerator ResizePlayerFOV()
    {
        _isChangingStage = true;

        float currentFOVSize = _FOVSize;
        float currentMultiplierFOV = _multiplierFOVSize;
        while (currentFOVSize != _targetFOVSize || currentMultiplierFOV != _targetMultiplierFOVSize)
        {
            currentFOVSize = Mathf.MoveTowards(currentFOVSize, _targetFOVSize, _currentFovSizeChangeSpeed * Time.deltaTime);
            currentMultiplierFOV = Mathf.MoveTowards(currentMultiplierFOV, _targetMultiplierFOVSize, _fovSizeMultiplierChangeSpeed * Time.deltaTime);

            _fieldOfView.viewRadius = currentFOVSize * currentMultiplierFOV;
            _sphereWallMask.localScale = new Vector3(currentFOVSize * currentMultiplierFOV * 2, currentFOVSize * currentMultiplierFOV * 2, 1);
            _shadow.localScale = _sphereWallMask.localScale * 1.2f;

            _FOVSize = currentFOVSize;
            _multiplierFOVSize = currentMultiplierFOV;

            yield return null;
        }

        _currentFovSizeChangeSpeed = _fovSizeChangeSpeed;
        _isChangingStage = false;
    }

    /// <summary>
    /// The cave and nursery triggers set the view to fixed stage sizes whatever the player's own
    /// stage. The nursery wall also resets nutrients to the current stage's threshold.
    /// </summary>
    public void StartGameEvent(Variables.GameTriggers eventTrigger)
    {
        switch (eventTrigger)
        {
            case Variables.GameTriggers.EnterOrroCave:
                UpdateTargetFOVSize(Variables.PlayerVariables.STAGEFOV[(int)Variables.StageState.Zygote]);
                break;
            case Variables.GameTriggers.ExitOrroCave:
                UpdateTargetFOVSize(Variables.PlayerVariables.STAGEFOV[(int)Variables.StageState.Blastocyst]);
                break;
            case Variables.GameTriggers.NurseryWall:
                UpdateTargetFOVSize(Variables.PlayerVariables.STAGEFOV[(int)Variables.StageState.Blastocyst]);

                _nutrients = Variables.PlayerVariables.STAGENUTRIENTS[(int)_gameManager.stageState];
                break;
        }
    }

    /// <summary>
    /// Starts pulling the orb in while the view closes at the fast speed.
    /// </summary>
    public void StartGameEnd(Transform orb)
    {
        StartCoroutine(GameEndCoroutine(orb));

        _currentFovSizeChangeSpeed = _fovSizeChangeSpeedFast;
        UpdateTargetFOVSize(0);
    }

    /// <summary>
    /// Each frame the orb moves toward the player's current position at twice base speed and
    /// shrinks by 2 units per second. Once it arrives it is destroyed and two sounds play, and the
    /// ending scene loads 5.25 seconds later.
    /// </summary>
    private IEnumerator GameEndCoroutine(Transform orb)
    {
        Vector3 orbPosition = orb.position;
        Vector3 orbScale = orb.localScale;
        while (orbPosition != transform.position)
        {
            yield return null;

            orbPosition = Vector3.MoveTowards(orbPosition, transform.position, _maximumMoveSpeed * 2f * Time.deltaTime);
            orb.position = orbPosition;

            orbScale = Vector3.MoveTowards(orbScale, Vector3.zero, Time.deltaTime * 2f);
            orb.localScale = orbScale;
        }

        Destroy(orb.gameObject);
        _gameManager.OrbEaten();
        _gameManager.PlaySFX3D(Variables.SFXTypes.Misc, Variables.SFXActions.CollideFlesh, transform.position);

        yield return new WaitForSeconds(0.75f);
        _gameManager.PlaySFX3D(Variables.SFXTypes.Misc, Variables.SFXActions.WakeUp, transform.position);
        
        yield return new WaitForSeconds(4.5f);

        _gameManager.LoadEndingScene();
    }

    /// <summary>
    /// Maps the stage to the matching creature type. A stage not listed leaves PlayerType
    /// unchanged.
    /// </summary>
    private void UpdatePlayerState()
    {
        switch (_gameManager.stageState)
        {
            case Variables.StageState.Zygote:
                PlayerType = Variables.Creatures.Zygote;
                break;
            case Variables.StageState.FourCell:
                PlayerType = Variables.Creatures.FourCell;
                break;
            case Variables.StageState.Morula:
                PlayerType = Variables.Creatures.Morula;
                break;
            case Variables.StageState.Blastocyst:
                PlayerType = Variables.Creatures.Blastocyst;
                break;
            case Variables.StageState.Fetus:
                PlayerType = Variables.Creatures.Fetus;
                break;
            case Variables.StageState.Infant:
                PlayerType = Variables.Creatures.Infant;
                break;
        }
    }

    /// <summary>
    /// Hitting anything mid-dash ends the dash and reflects it off the contact normal at
    /// _dashBouncePercentage of the dash speed: 25 × 0.2 = 5.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (_onDash)
        {
            TryBreakWall(collision);
            _onDash = false;

            _rigidbody.velocity = Vector3.Reflect(dashDirection, collision.contacts[0].normal) * _usedDashSpeed * _dashBouncePercentage;
            SetMaximumSpeed(_usedDashSpeed * _dashBouncePercentage);
        }
    }

    /// <summary>
    /// Covers a dash that starts while the player already touches a collider, where no enter event
    /// fires.
    /// </summary>
    private void OnCollisionStay2D(Collision2D collision)
    {
        if (_onDash)
        {
            float dotProduct = Vector3.Dot(collision.contacts[0].normal, dashDirection);
            if (dotProduct < 0)
            {
                //* Dot < 0 means contact normal and dash direction are oposite, or the player is trying to get out of the wall collider *//
                TryBreakWall(collision);
                _onDash = false;

                _rigidbody.velocity = Vector3.Reflect(dashDirection, collision.contacts[0].normal) * _usedDashSpeed * _dashBouncePercentage;
                SetMaximumSpeed(_usedDashSpeed * _dashBouncePercentage);
            }
        }
    }

    /// <summary>
    /// A BreakableWall is handed the stage and handles the rest. Rock and flesh tags only play an
    /// impact sound at the first contact point.
    /// </summary>
    private void TryBreakWall(Collision2D collision)
    {
        GameObject other = collision.gameObject;
        BreakableWall brokenWall = other.GetComponent<BreakableWall>();

        if (brokenWall != null)
        {
            brokenWall.TryBreakWall(_gameManager.stageState);
        }
        else if (other.CompareTag("RockWall"))
        {
            _gameManager.PlaySFX3D(Variables.SFXTypes.Environment, Variables.SFXActions.CollideRock, collision.contacts[0].point);
        }
        else if (other.CompareTag("FleshWall"))
        {
            _gameManager.PlaySFX3D(Variables.SFXTypes.Environment, Variables.SFXActions.CollideFlesh, collision.contacts[0].point);
        }
    }

    #endregion
}

/// <summary>
/// Forwards hits and queries to the PlayerController that called Init on it, and exposes that
/// controller as IAttachable and IFeedable. It has no controller until Init runs.
/// </summary>
public class PlayerReceptor : MonoBehaviour
{
    private PlayerController _playerController;

    public void Init(PlayerController playerController)
    {
        _playerController = playerController;
    }

    public bool ApplyHit(Vector3 hitSource, Variables.StageState applyUntilState, float hitForce, bool dealsDamage = true)
    {
        return _playerController.ApplyHit(hitSource, applyUntilState, hitForce, dealsDamage);
    }

    public Transform GetPlayerTransform() => _playerController.transform;

    public Variables.Creatures GetPlayerType() => _playerController.PlayerType;

    public IAttachable PlayerAttachable => _playerController;
    public IFeedable PlayerFeedable => _playerController;
}
