/*
 * Eases the virtual camera's orthographic size toward a per-stage value and passes fixed ticks on
 * to a parallax effect. Init sets the size at once from the stage size table, using the game
 * manager's current stage as the index. Later stage changes or game events set a target size and
 * start a coroutine that moves the lens toward it on each frame. Only one coroutine runs at a
 * time: a new target that arrives while it is running just replaces the value it is chasing.
 */
using System.Collections;
using UnityEngine;
using Cinemachine;

public class CameraController : MonoBehaviour
{
    [Header("Camera Data")]
    [SerializeField] private CinemachineVirtualCamera _virtualCamera = default;
    [SerializeField] private Transform _mainCamera = default;
    [Header("Paralax Data")]
    [SerializeField] private ParallaxEffect _parallaxEffect = default;

    private bool _isChangingview; // puede controlarse al cambiar con switch
    private float _viewChangeSpeed = 5f;
    private float _targetOrthograficSize;

    private GameManager _gameManager;

    public void Init(GameManager gameManager)
    {
        _gameManager = gameManager;
        _virtualCamera.m_Lens.OrthographicSize = Variables.CameraVariables.STAGEORTHOGRAFICSIZE[(int)_gameManager.stageState];
        _parallaxEffect.Init(_mainCamera);
    }

    public void FixedTick()
    {
        _parallaxEffect.FixedTick();
    }

    public void StartGameEvent(Variables.GameTriggers eventTrigger)
    {
        // Each trigger maps to a fixed index in the stage size table. Any other trigger leaves the
        // camera unchanged.
        switch (eventTrigger)
        {
            case Variables.GameTriggers.EnterOrroCave:
                StartCameraViewChange(0);
                break;
            case Variables.GameTriggers.ExitOrroCave:
                StartCameraViewChange(2);
                break;
            case Variables.GameTriggers.NurseryWall:
                StartCameraViewChange(3);
                break;
        }
    }

    public void StartCameraViewChange(int stageIndex)
    {
        _targetOrthograficSize = Variables.CameraVariables.STAGEORTHOGRAFICSIZE[stageIndex];
        if (!_isChangingview)
        {
            StartCoroutine(ChangeCameraView());
        }
    }

    private IEnumerator ChangeCameraView()
    {
        _isChangingview = true;
        float currentOrthographicSize = _virtualCamera.m_Lens.OrthographicSize;
        // Exact equality can end the loop because MoveTowards returns the target itself once it is
        // within one step of it. For example, at speed 5 with 0.02 s frames, the size moves 0.1
        // per frame.
        while (currentOrthographicSize != _targetOrthograficSize)
        {
            currentOrthographicSize = Mathf.MoveTowards(currentOrthographicSize, _targetOrthograficSize, _viewChangeSpeed * Time.deltaTime);
            _virtualCamera.m_Lens.OrthographicSize = currentOrthographicSize;
            yield return null;
        }
        _isChangingview = false;
    }
}
