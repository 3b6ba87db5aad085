/*
 * Spawns one enemy per configured entry, each with its own creature type and offset from this
 * object, and registers them with the AIController. Spawning happens once: in Init when no game
 * event is used, otherwise on the first matching trigger. Tick and EnemyDestroyed do nothing, and
 * the object destroys itself when the stage reaches the configured state.
 */
using Variables;
using UnityEngine;

public class SpawnEnemiesInPosition : MonoBehaviour, IEnemySpawner, ITriggerable
{
    [SerializeField] private bool _useGameEvent = true;
    [SerializeField] private StageState _destroyOnState = StageState.Length;

    [Header("Event Data")]
    [SerializeField] private GameTriggers _triggerEvent;
    private bool _eventTriggered;

    [Header("Spawn Data")]
    [SerializeField] private EnemyPosition[] _spawnPositions;

    private AIController _aiController;

    public void SpawnEnemy()
    {
        if (_spawnPositions == null) return;

        for (int i = 0; i < _spawnPositions.Length; i++)
        {
            EnemyController enemy = _aiController.GetEnemyTemplate(_spawnPositions[i].type);
            // The controller's template is cloned, parented under the AI controller's transform
            // and activated before AddNewAI receives it with this spawner as owner.
            enemy = Instantiate(enemy, transform.position + _spawnPositions[i].position, Quaternion.identity, _aiController.transform);
            enemy.gameObject.SetActive(true);
            _aiController.AddNewAI(enemy, this);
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
        // _eventTriggered blocks repeats, so a second matching event spawns nothing.
        if (!_eventTriggered && _useGameEvent && trigger == _triggerEvent)
        {
            _eventTriggered = true;
            SpawnEnemy();
        }
    }

    [System.Serializable]
    public struct EnemyPosition
    {
        public Vector3 position;
        public Creatures type;
    }

    private void OnDrawGizmos()
    {
        if (_spawnPositions == null || _spawnPositions.Length < 1) return;

        Gizmos.color = Color.magenta;

        for (int i = 0; i < _spawnPositions.Length; i++)
            Gizmos.DrawIcon(transform.position + _spawnPositions[i].position, GeneralVariables.GetGizmoIcon(_spawnPositions[i].type));
    }
}
