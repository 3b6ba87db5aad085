/*
 * Drives the in-game HUD and pause menu. Each Tick handles Escape to pause or resume; while
 * unpaused, it moves the UI cursor to the mouse and, during a dash cooldown, scales the dash ring
 * by the player's dash percentage. The nutrient bar is either set at once or eased toward a target
 * by a coroutine, and two flags coordinate the two paths. Pausing sets Time.timeScale to 0 and
 * sets the static GameIsPaused flag.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIController : MonoBehaviour, IAudioPlayer
{
    [Header("Cursor Data")]
    [SerializeField] private Transform _UICursor = default;
    [SerializeField] private Transform _UICursorDash = default;
    [SerializeField] private GameObject _UICursorEmpty = default;
    [SerializeField] private GameObject _UICursorFull = default;

    [Header("Nutrients Data")]
    [SerializeField] private Transform _UINutrientsFill = default;
    [SerializeField] private Image _UIStageImage = default;
    [SerializeField] private Sprite[] _StageSprites = default;
    [SerializeField] private float _resizeSpeed = 0.5f;

    [Header("Cursor Data")]
    [SerializeField] private GameObject _UIInfo = default;

    private bool _inDashCooldown;

    private bool _inNutrientResizing;
    private bool _stopResizing;
    private float _nutrientPercentage;
    private float _targetNutrientPercentage;

    /// <summary>
    /// Both this flag and Time.timeScale outlive a scene load, which is why LoadMainMenu resumes
    /// before loading.
    /// </summary>
    public static bool GameIsPaused = false;
    [SerializeField] private GameObject _pauseMenuUI = default;
    [SerializeField] private PauseMenu _pauseMenu = default;
    [SerializeField] private OptionsMenu _optionsMenu = default;
    
    private bool _orbEaten = false;

    private GameManager _gameManager;

    public void Init(GameManager gameManager, int stage)
    {
        _gameManager = gameManager;
        SetStageSprite(stage);
        SetNutrientsPercentage(0, true);
        _pauseMenu.Init(this);
        _optionsMenu.Init(this);
    }

    public void Tick(float deltaTime)
    {
        // Escape closes the pause menu only when the options menu is not open, and it cannot open
        // the menu once the orb has been eaten.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if (GameIsPaused)
            {
                if (!_optionsMenu.gameObject.activeSelf)
                {
                    ResumeGame();
                }
            }
            else if(!_orbEaten)
            {
                PauseGame();
            }
        }

        if (GameIsPaused)
        {
            return;
        }

        // Skipped while paused, so the cursor stays where it was when the menu opened.
        _UICursor.position = Input.mousePosition;
        
        if(_inDashCooldown)
        {
            _UICursorDash.localScale = Vector3.one * _gameManager.GetDashPercentage();
        }
    }

    public void OrbEaten()
    {
        _orbEaten = true;
        _UIInfo.SetActive(false);
    }

    public void SetNutrientsPercentage(float percentage, bool setDirectly)
    {
        // A direct set writes the bar at once and asks any running easing coroutine to stop; the
        // coroutine ends at its next loop check.
        if (setDirectly)
        {
            _nutrientPercentage = percentage;
            _UINutrientsFill.localScale = Vector3.one * _nutrientPercentage;
            if(_inNutrientResizing)
            {
                _stopResizing = true;
            }
        }
        else
        {
            _targetNutrientPercentage = percentage;
            // A change during a running animation only retargets it, so only one coroutine runs at
            // a time. It also cancels a stop that a direct set asked for in this frame.
            _stopResizing = false;
            if(!_inNutrientResizing)
            {
                StartCoroutine(ResizeNutrientsPercentage());
            }
        }
    }

    public void SetStageSprite(int stageID)
    {
        // stageID indexes the sprite array directly, so there must be one sprite for each stage
        // value used.
        _UIStageImage.sprite = _StageSprites[stageID];
    }

    public void StartDashCooldown()
    {
        // Shows the empty cursor and starts the dash ring at zero scale. Tick grows the ring until
        // EndDashCooldown swaps in the full cursor.
        _inDashCooldown = true;
        _UICursorDash.localScale = Vector3.zero;
        _UICursorDash.gameObject.SetActive(true);
        _UICursorEmpty.SetActive(true);
        _UICursorFull.SetActive(false);
    }

    public void EndDashCooldown()
    {
        _inDashCooldown = false;
        _UICursorDash.gameObject.SetActive(false);
        _UICursorEmpty.SetActive(false);
        _UICursorFull.SetActive(true);
    }

    private System.Collections.IEnumerator ResizeNutrientsPercentage()
    {
        _inNutrientResizing = true;
        float currentnutrientPercentage = _nutrientPercentage;
        // Stops on reaching the target or on a stop request. With _resizeSpeed at 0.5 and 0.02 s
        // frames, the bar moves 0.01 per frame, so going from 0 to 1 takes 100 frames. It uses
        // Time.deltaTime, so it halts while the game is paused.
        while (currentnutrientPercentage != _targetNutrientPercentage && !_stopResizing)
        {
            // Moves on from the shown value, which a direct set may have changed.
            currentnutrientPercentage = Mathf.MoveTowards(_nutrientPercentage, _targetNutrientPercentage, _resizeSpeed * Time.deltaTime);
            _nutrientPercentage = currentnutrientPercentage;
            _UINutrientsFill.localScale = Vector3.one * _nutrientPercentage;
            yield return null;
        }
        // Clears the stop flag so that the next eased set is not cancelled straight away.
        _stopResizing = false;
        _inNutrientResizing = false;
    }
    
    public void Play2DAudio(Variables.SFXTypes type, Variables.SFXActions action)
    {
        _gameManager.PlaySFX2D(type, action);
    }
    
    
    
    public void LoadOptionsMenu()
    {
        _optionsMenu.OpenMenu(_pauseMenu.gameObject);
    }

    public void LoadMainMenu()
    {
        ResumeGame();
        _gameManager.LoadMainMenu();
    }

    public void QuitGame()
    {
        _gameManager.Close();
    }

    public void ResumeGame()
    {
        _pauseMenuUI.SetActive(false);
        Time.timeScale = 1f;
        GameIsPaused = false;
        Cursor.visible = false;
    }

    private void PauseGame()
    {
        _pauseMenuUI.SetActive(true);
        Time.timeScale = 0f;
        GameIsPaused = true;
        Cursor.visible = true;
    }
}
