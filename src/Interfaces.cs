/*
 * Declares the contracts that game objects implement to be stored in a heap, attached and bounced,
 * fed, spawn enemies, react to game triggers and play sound.
 */
using UnityEngine;
using Variables;
/// <summary>
/// Implementers supply both CompareTo and a settable HeapIndex, so one object carries its own
/// ordering and its stored position.
/// </summary>
public interface IHeapItem<T> : System.IComparable<T>
{
    int HeapIndex { get; set; }
}
public interface IAttachable
{
    Rigidbody2D GetRigidbody2D();
    void Bounce(Vector3 source, float force);
    void Attach();
    void Unattach();
    Creatures GetCreatureType();
}
public interface IFeedable
{
    bool CanEat(StageState feedSinceStatge, Creatures creatureType);
    Vector3 GetHunterPosition();
    void GiveNutrients(int nutrients);
    void StartEating();
}
/// <summary>
/// Inheriting ITriggerable means every enemy spawner must also handle TriggerEvent, beside Init,
/// Tick and the spawn and destroy calls.
/// </summary>
public interface IEnemySpawner : ITriggerable
{
    void SpawnEnemy();
    void Init(AIController aIController);
    void Tick(float deltaTime);
    void EnemyDestroyed();
    bool TryDestroyOnStateChange(StageState state);
}
public interface ITriggerable
{
    void TriggerEvent(GameTriggers trigger);
}

public interface IAudioPlayer
{
    void Play2DAudio(SFXTypes type, SFXActions action);
}
