/*
 * Spawns one creature type at offsets picked at random from a fixed list: an initial batch on
 * activation, then one more at random intervals while the live count is below the number of
 * offsets. Each spawn raises the live count and EnemyDestroyed lowers it, so Tick refills the
 * group as enemies die. Activation happens in Init when no game event is used, otherwise on the
 * first matching trigger.
 */
using Variables;
using UnityEngine;

public class SpawnEnemyInRandomPositions : MonoBehaviour, IEnemySpawner, ITriggerable
{
    [SerializeField] private bool _useGameEvent = true;
    [SerializeField] private StageState _destroyOnState = StageState.Length;

    [Header("Event Data")]
    [SerializeField] private GameTriggers _triggerEvent;
    private bool _eventTriggered;

    [Header("Spawn Data")]
    [SerializeField] private Creatures _enemyType = Creatures.Noty;
    [SerializeField] private Vector3[] _spawnPositions;
    [SerializeField] private int _spawnOnStart = 10;
    [SerializeField] private float _minimumSpawnTime = 2f;
    [SerializeField] private float _maximumSpawnTime = 5f;

    private float _spawnCounter;
    private int _spawnedEnemies;

    private AIController _aiController;
    private EnemyController _enemyToSpawn;

    public void SpawnEnemy()
    {
        if (_enemyToSpawn == null) return;
        if (_spawnPositions == null || _spawnPositions.Length < 1) return;

        _spawnedEnemies += 1;
        // Random.Range with ints excludes the upper bound, so any index from 0 to Length - 1 can
        // be chosen, including one already occupied.
        int randomSpawn = Random.Range(0, _spawnPositions.Length);
        Vector3 enemyPos = transform.position + _spawnPositions[randomSpawn];
        EnemyController enemy = Instantiate(_enemyToSpawn, enemyPos, Quaternion.identity, _aiController.transform);
        enemy.gameObject.SetActive(true);
        _aiController.AddNewAI(enemy, this);
    }

    public void Init(AIController aiController)
    {
        _aiController = aiController;
        _enemyToSpawn = _aiController.GetEnemyTemplate(_enemyType);
        // The countdown only runs after activation, so the first timed spawn comes that many
        // seconds after it.
        _spawnCounter = Random.Range(_minimumSpawnTime, _maximumSpawnTime);
        if (!_useGameEvent) FirstSpawn();
    }

    public void Tick(float deltaTime)
    {
        if (!_eventTriggered) return;
        // Example: with 4 offsets and 4 live enemies, spawning pauses until one is reported
        // destroyed.
        if (_spawnedEnemies >= _spawnPositions.Length) return;
        _spawnCounter -= deltaTime;
        if (_spawnCounter <= 0f)
        {
            _spawnCounter = Random.Range(_minimumSpawnTime, _maximumSpawnTime);
            SpawnEnemy();
        }
    }

    public void EnemyDestroyed()
    {
        _spawnedEnemies -= 1;
    }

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
        if (!_eventTriggered && _useGameEvent && trigger == _triggerEvent) FirstSpawn();
    }

    void FirstSpawn()
    {
        _eventTriggered = true;
        // The initial batch is capped by both _spawnOnStart and the offset count, e.g. 10 and 3
        // spawn 3.
        for (int i = 0; i < _spawnOnStart && i < _spawnPositions.Length; i++) SpawnEnemy();
    }

    private void OnDrawGizmos()
    {
        if (_spawnPositions == null || _spawnPositions.Length < 1) return;

        Gizmos.color = Color.magenta;

        for (int i = 0; i < _spawnPositions.Length; i++)
            Gizmos.DrawIcon(transform.position + _spawnPositions[i], GeneralVariables.GetGizmoIcon(_enemyType));
    }
}
