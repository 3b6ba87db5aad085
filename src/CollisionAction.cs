/*
 * Base component for collision responses: each overridable hook does nothing by default, so a
 * subclass responds only to the events it overrides.
 */
using UnityEngine;

public abstract class CollisionAction : MonoBehaviour {
    /// <summary>
    /// Stays null until Init runs.
    /// </summary>
    protected CollisionController _collisionController;

    /// <summary>
    /// Serialized so it can be set in the Inspector; defaults to true, and this class never reads
    /// it itself.
    /// </summary>
    [SerializeField]
    protected bool _isActive = true;

    public void Init(CollisionController collisionController) {
        _collisionController = collisionController;
    }

    /// <summary>
    /// Empty virtual bodies let subclasses override only the hooks they need.
    /// </summary>
    public virtual void CommitEnemyEnterAction(CollisionController collisionController) { } // 敵物進入碰撞
    public virtual void CommitPlayerEnterAction(PlayerReceptor playerReceptor) { } // 玩家進入碰撞
    public virtual void CommitEnemyEnterTriggerAction(CollisionController collisionController) { } // 敵物進入觸發
    public virtual void CommitPlayerStayAction(PlayerReceptor playerReceptor) { } // 玩家停留碰撞
    public virtual void CommitEnemyStayTriggerAction(CollisionController collisionController) { } // 敵物停留觸發
    public virtual void CommitPlayerExitAction(PlayerReceptor playerReceptor) { } // 玩家離開碰撞
    public virtual void CommitEnemyExitTriggerAction(CollisionController collisionController) { } // 敵物離開觸發
    public virtual void CommitExtraEnterAction(string tag) { } // 額外條件進入碰撞
    public virtual void CommitExtraExitAction(string tag) { } // 額外條件離開碰撞
}
