/*
 * Spawns a fixed set of slither enemies around this object's position, once at Init or once when a
 * matching game trigger arrives, and registers each with the AI controller as spawned by this
 * spawner. Each SlitherData entry gives an offset from this transform, a rotation about z and a
 * body-size range passed to the new enemy. The object removes itself when the stage reaches
 * _destroyOnState.
 */
using UnityEngine;

public class SpawnCustomSlithersInPosition : MonoBehaviour, IEnemySpawner, ITriggerable
{
    [Header("Event Data")]
    [SerializeField] private bool _useGameEvent = true;
    [SerializeField] private Variables.GameTriggers _triggerEvent;
    [SerializeField] private Variables.StageState _destroyOnState = Variables.StageState.Length;
    /// <summary>
    /// Set on the first spawn so that neither Init nor a later trigger can spawn the group a second
    /// time.
    /// </summary>
    private bool _eventTriggered;

    [Header("Spawn Data")]
    [SerializeField] private SlitherData[] _spawnPositions;

    private AIController _aiController;

    public void SpawnEnemy()
    {
        if (_spawnPositions == null) return;

        SlitherSuckerController enemy;
        Vector3 upDirection;
        for (int i = 0; i < _spawnPositions.Length; i++)
        {
            // Rotates world up by zRotation degrees about z; e.g. 90 gives (-1, 0, 0), and
            // FromToRotation from up to that vector gives the enemy the same 90-degree z rotation.
            upDirection = Quaternion.Euler(0, 0, _spawnPositions[i].zRotation) * Vector3.up;
            // Get enemy template
            enemy = _aiController.GetEnemyTemplate(Variables.Creatures.Slither) as SlitherSuckerController;

            // Spawn enemy
            enemy = Instantiate(enemy, transform.position + _spawnPositions[i].position, Quaternion.FromToRotation(Vector3.up, upDirection), _aiController.transform);
            enemy.gameObject.SetActive(true);

            enemy.SetBodySize(_spawnPositions[i].minimumBodyParts, _spawnPositions[i].maximumBodyParts);

            _aiController.AddNewAI(enemy, this);
        }
    }

    public void Init(AIController aiController)
    {
        // Must run before any trigger arrives, since SpawnEnemy reads _aiController.
        _aiController = aiController;

        if (!_useGameEvent)
        {
            _eventTriggered = true;
            SpawnEnemy();
        }
    }

    public void Tick(float deltaTime) { } // Nothing should happen.

    public void EnemyDestroyed() { } // Nothing should happen.

    public bool TryDestroyOnStateChange(Variables.StageState state)
    {
        // Compares stage states by enum order: the GameObject goes once the given state is at or
        // past _destroyOnState, and true tells the caller it was removed.
        if (state >= _destroyOnState)
        {
            Destroy(gameObject);
            return true;
        }

        return false;
    }

    public void TriggerEvent(Variables.GameTriggers trigger)
    {
        if (!_eventTriggered && _useGameEvent && trigger == _triggerEvent)
        {
            _eventTriggered = true;
            SpawnEnemy();
        }
    }

    private void OnDrawGizmos()
    {
        if (_spawnPositions == null || _spawnPositions.Length < 1) return;

        Gizmos.color = Color.magenta;
        for (int i = 0; i < _spawnPositions.Length; i++)
        {
            Vector3 upDirection = Quaternion.Euler(0, 0, _spawnPositions[i].zRotation) * Vector3.up;
            // A ray of length one along each spawn's up direction, the same heading the enemy is
            // spawned with.
            Gizmos.DrawRay(transform.position + _spawnPositions[i].position, upDirection);
            Gizmos.DrawIcon(transform.position + _spawnPositions[i].position, Variables.GeneralVariables.GetGizmoIcon(Variables.Creatures.Slither), false);
        }
    }

    [System.Serializable]
    public struct SlitherData
    {
        public Vector3 position;
        public int minimumBodyParts;
        public int maximumBodyParts;
        public float zRotation;
    }
}
