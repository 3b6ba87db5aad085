/*
 * Spawns one creature type at random points around this object: an initial batch on activation,
 * then one at a time at random intervals while fewer than _maximumSpawned are alive. Activation
 * happens in Init when no game event is used, otherwise on the first matching trigger;
 * EnemyDestroyed lowers the live count so timed spawns resume.
 */
using Variables;
using UnityEngine;

public class SpawnEnemyRandomInRadius : MonoBehaviour, IEnemySpawner, ITriggerable
{
    [SerializeField] private bool _useGameEvent = true;
    [SerializeField] private StageState _destroyOnState = StageState.Length;

    [Header("Event Data")]
    [SerializeField] private GameTriggers _triggerEvent;
    private bool _eventTriggered;

    [Header("Spawn Data")]
    [SerializeField] private Creatures _enemyType = Creatures.Noty;
    [SerializeField] private float _spawnRadius = 4f;
    [SerializeField] private int _spawnOnStart = 10;
    [SerializeField] private int _maximumSpawned = 5;
    [SerializeField] private float _minimumSpawnTime = 2f;
    [SerializeField] private float _maximumSpawnTime = 5f;

    private float _spawnCounter;
    private int _spawnedEnemies;

    private AIController _aiController;
    private EnemyController _enemyToSpawn;

    public void SpawnEnemy()
    {
        if (_enemyToSpawn == null) return;

        _spawnedEnemies += 1;
        // Each axis is drawn independently from -radius to radius, so points fill a square of side
        // 2 × radius; at radius 4 its corners lie about 5.66 units from the centre, outside the
        // gizmo's circle.
        Vector3 enemyPos = transform.position + new Vector3(Random.Range(-_spawnRadius, _spawnRadius), Random.Range(-_spawnRadius, _spawnRadius), 0f);
        EnemyController enemy = Instantiate(_enemyToSpawn, enemyPos, Quaternion.identity, _aiController.transform);
        enemy.gameObject.SetActive(true);
        _aiController.AddNewAI(enemy, this);
    }

    public void Init(AIController aiController)
    {
        _aiController = aiController;
        _enemyToSpawn = _aiController.GetEnemyTemplate(_enemyType);
        _spawnCounter = Random.Range(_minimumSpawnTime, _maximumSpawnTime);
        if (!_useGameEvent) FirstSpawn();
    }

    public void Tick(float deltaTime)
    {
        if (!_eventTriggered) return;
        // Example: with _maximumSpawned 5 and 5 alive, the countdown stops until EnemyDestroyed
        // brings the count to 4.
        if (_spawnedEnemies >= _maximumSpawned) return;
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
        // The initial batch is not limited by _maximumSpawned: with the defaults 10 and 5 it
        // spawns 10, and Tick then waits until the count falls below 5.
        for (int i = 0; i < _spawnOnStart; i++) SpawnEnemy();
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        // The wire sphere shows the radius, and the creature icon marks the centre.
        Gizmos.DrawWireSphere(transform.position, _spawnRadius);
        Gizmos.DrawIcon(transform.position, GeneralVariables.GetGizmoIcon(_enemyType));
    }
}
