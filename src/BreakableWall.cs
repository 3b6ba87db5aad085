/*
 * Controls a wall that blocks grid nodes until a stage threshold is reached, then opens them, may
 * raise a game event, and may grow back. Grid construction hands the wall each node its collider
 * overlaps, so PreGridInit must run before the grid is built and PostGridInit after it. Once
 * broken, a proximity handler, if assigned, makes a coroutine wait until nothing is detected, then
 * scale the art back up and block the nodes again. The openable-wall methods toggle signal
 * objects, change the break threshold and can swap the wall art for an alternate version.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Variables;

public class BreakableWall : MonoBehaviour
{
    /// <summary>
    /// Scale gained per second while regrowing, so the art reaches full size after about 0.2
    /// seconds (1 / 5).
    /// </summary>
    private const float WALLSCALESPEED = 5f;

    [SerializeField] private bool _isFleshyWall;

    [Header("BreakableWall Components")]
    [SerializeField] private GameObject _wallArt;
    [SerializeField] private Collider2D _wallCollider;

    [SerializeField] private GameObject _wallArtExternalChange;
    [SerializeField] private GameObject _wallParticles;
    [SerializeField] private WallProximityHandler _proximityHandler;

    [SerializeField] private GameObject _wallSignalHolder;
    [SerializeField] private GameObject[] _wallSignals;

    [Header("Event Data")]
    [SerializeField] private StageState _breakSinceState = StageState.Infant;

    [SerializeField] private GameTriggers _eventToTrigger;
    [SerializeField] private bool _triggerEventOnce = true;
    private bool _eventTriggered;

    [Header("Trigger Data")]
    [SerializeField] private bool _startDisabled;
    [SerializeField] private GameTriggers _regenerateEvent;

    private LevelController _levelController;
    /// <summary>
    /// Filled by Grid.CreateGrid through AddCollidingNode; these nodes become walkable on break and
    /// unwalkable after regrowth.
    /// </summary>
    private List<Node> _collidingNodes;

    #region Build Data

    public void PreGridInit(LevelController levelController)
    {
        _levelController = levelController;
        _collidingNodes = new List<Node>();
    }

    public void PostGridInit()
    {
        // A wall that starts disabled opens its nodes and hides itself without particles, sound or
        // events.
        if (!_startDisabled) return;

        foreach (Node node in _collidingNodes)
            node.IsNowWalkable();

        _wallArt.SetActive(false);
        _wallSignalHolder.SetActive(false);
        _wallCollider.enabled = false;
    }

    #endregion

    #region Wall Regeneration

    public void TryBreakWall(StageState currentStage)
    {
        if (currentStage >= _breakSinceState) BreakWall();
    }

    private void BreakWall()
    {
        foreach (Node node in _collidingNodes)
            node.IsNowWalkable();

        if (!_eventTriggered && _eventToTrigger != GameTriggers.None)
        {
            // When _triggerEventOnce is false the flag stays false, so every break raises the
            // event again.
            _eventTriggered = _triggerEventOnce;
            _levelController.TriggerGameEvent(_eventToTrigger);
        }

        _wallArt.SetActive(false);
        _wallSignalHolder.SetActive(false);
        _wallParticles.SetActive(true);
        _wallCollider.enabled = false;

        if (_proximityHandler != null)
        {
            // Without a proximity handler the wall stays open.
            StartCoroutine(TryRegenerateWall(_proximityHandler));
        }

        if (_isFleshyWall)
            _levelController.PlaySFX2D(SFXTypes.Wall, SFXActions.CollideFlesh);
        else
            _levelController.PlaySFX2D(SFXTypes.Wall, SFXActions.CollideRock);
    }

    IEnumerator TryRegenerateWall(WallProximityHandler proximityHandler)
    {
        bool isDetected;
        bool lastExternal;

        // Waits at least one frame, then keeps waiting while the handler reports an entity, so
        // regrowth starts only once nothing is detected.
        do
        {
            yield return null;
            isDetected = proximityHandler.EntityDetected;
            lastExternal = proximityHandler.LastActiveExternal;
        }

        while (isDetected);

        if (lastExternal)
        {
            // Raises the threshold to StageState.Length, hides the signals and swaps to the
            // alternate art, which the regrowth below then shows.
            ReSetOpenableWall(StageState.Length, false, false);
        }

        if (_isFleshyWall)
            _levelController.PlaySFX3D(SFXTypes.Wall, SFXActions.RegenFlesh, transform.position);
        else
            _levelController.PlaySFX3D(SFXTypes.Wall, SFXActions.RegenRock, transform.position);

        yield return StartCoroutine(RegenerateWall());
    }

    IEnumerator RegenerateWall()
    {
        float scaleValue = 0f;
        // Sprites are set to zero scale before the art is activated, so no frame shows the wall at
        // full size.
        SpriteRenderer[] wallSprites = _wallArt.GetComponentsInChildren<SpriteRenderer>();

        for (int i = 0; i < wallSprites.Length; i++)
            wallSprites[i].transform.localScale = Vector3.one * scaleValue;

        _wallArt.SetActive(true);

        while (scaleValue < 1f)
        {
            yield return null;

            scaleValue += Time.deltaTime * WALLSCALESPEED;

            for (int i = 0; i < wallSprites.Length; i++)
                wallSprites[i].transform.localScale = Vector3.one * scaleValue;
        }

        // The collider returns only after the art is full size; the nodes are blocked one frame
        // later, together with the signals reappearing.
        _wallCollider.enabled = true;
        yield return null;

        _wallSignalHolder.SetActive(true);
        _wallParticles.SetActive(false);

        foreach (Node node in _collidingNodes)
            node.IsNowNotWalkable();
    }

    #endregion

    #region Openable Wall Support

    public void TrySetOpenableWall(StageState state)
    {
        if (_breakSinceState == state) SetOpenableWall();
    }

    private void SetOpenableWall()
    {
        for (int i = 0; i < _wallSignals.Length; i++)
            _wallSignals[i].SetActive(true);
    }

    public void ReSetOpenableWall(StageState stage, bool active, bool changeDirectly = true)
    {
        // With changeDirectly false only the references swap, and visibility is left to the code
        // that next activates _wallArt.
        _breakSinceState = stage;

        for (int i = 0; i < _wallSignals.Length; i++)
            _wallSignals[i].SetActive(active);

        if (_wallArtExternalChange != null)
        {
            if (changeDirectly)
            {
                _wallArt.SetActive(false);
                _wallArtExternalChange.SetActive(true);
            }

            GameObject wall = _wallArt;
            _wallArt = _wallArtExternalChange;
            _wallArtExternalChange = wall;
        }

    }

    #endregion

    public void DeactivateWall()
    {
        gameObject.SetActive(false);
    }

    public void AddCollidingNode(Node node)
    {
        _collidingNodes.Add(node);
    }

    public void EventWasTriggered(GameTriggers eventTrigger)
    {
        // An inactive wall, such as one hidden by DeactivateWall, ignores events.
        if (!gameObject.activeSelf) return;

        if (_triggerEventOnce && eventTrigger == _eventToTrigger)
        {
            _eventTriggered = true;
        }

        if (eventTrigger == _regenerateEvent)
        {
            // Keeps the current threshold but hides the signals and swaps the art before
            // regrowing.
            ReSetOpenableWall(_breakSinceState, false, false);
            StartCoroutine(RegenerateWall());
        }
    }

}
