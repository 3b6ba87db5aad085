/*
 * Spawns one Vobble enemy at each configured offset from this object, sizes each body from its
 * minimum and maximum part counts, and registers them with the AIController. Init stores the
 * controller and spawns at once when no game event is used; otherwise the first matching trigger
 * spawns the group and later triggers are ignored. There is no timed spawning, and the object
 * destroys itself once the stage reaches the configured state.
 */
using Variables;
using UnityEngine;

public class SpawnCustomVobblesInPosition : MonoBehaviour, IEnemySpawner, ITriggerable
{
    [SerializeField] private bool _useGameEvent = true;
    [SerializeField] private StageState _destroyOnState = StageState.Length;

    [Header("Event Data")]
    [SerializeField] private GameTriggers _triggerEvent;
    private bool _eventTriggered;

    [Header("Spawn Data")]
    [SerializeField] private VobbleData[] _spawnPositions;  // Special cases on the enemy type spawned

    private AIController _aiController;

    public void SpawnEnemy()
    {
        if (_spawnPositions == null) return;

        for (int i = 0; i < _spawnPositions.Length; i++)
        {
            // The template is cast to VobbleController so SetBodySize can be called; each copy is
            // parented under the AI controller and activated explicitly.
            VobbleController newVobble = _aiController.GetEnemyTemplate(Creatures.Vobble) as VobbleController;

            newVobble = Instantiate(newVobble, transform.position + _spawnPositions[i].position, Quaternion.identity, _aiController.transform);
            newVobble.gameObject.SetActive(true);

            newVobble.SetBodySize(_spawnPositions[i].minimumBodyParts, _spawnPositions[i].maximumBodyParts);
            _aiController.AddNewAI(newVobble, this);
        }
    }

    public void Init(AIController aiController)
    {
        _aiController = aiController;
        if (!_useGameEvent)        // If there are no events, then initialize the spawner
        {
            _eventTriggered = true;
            SpawnEnemy();
        }
    }

    public void Tick(float deltaTime) { }

    public void EnemyDestroyed() { }

    /// <summary>
    /// Returns true, after calling Destroy on this object, when the stage is at or past
    /// _destroyOnState.
    /// </summary>
    public bool TryDestroyOnStateChange(StageState state)
    {
        if (state >= _destroyOnState)
        {
            Destroy(gameObject);
            return true;
        }

        return false;
    }

    // ITriggerable
    public void TriggerEvent(GameTriggers trigger)
    {
        if (!_eventTriggered && _useGameEvent && trigger == _triggerEvent)
        {
            _eventTriggered = true;
            SpawnEnemy();
        }
    }

    [System.Serializable]
    public struct VobbleData
    {
        public Vector3 position;

        public int minimumBodyParts;
        public int maximumBodyParts;
    }

    private void OnDrawGizmos()
    {
        // Draws the Vobble icon at each spawn offset in the editor.
        if (_spawnPositions == null || _spawnPositions.Length < 1) return;

        Gizmos.color = Color.magenta;

        for (int i = 0; i < _spawnPositions.Length; i++)
            Gizmos.DrawIcon(transform.position + _spawnPositions[i].position, GeneralVariables.GetGizmoIcon(Creatures.Vobble));
    }
}
