/*
 * Forwards enter events from another enemy or from the player to the owning collision controller
 * as an AttachAny action carrying that side's attachable, if it has one.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionController))]
public class AttachAnyCollisionAction : CollisionAction
{
    [SerializeField]
    private bool _dontAttachEnemies;

    public override void CommitEnemyEnterAction(CollisionController collisionController)
    {
        // When this flag is set, enemies are ignored but the player is still handled.
        if (_dontAttachEnemies)
            return;

        IAttachable attachable = collisionController.EnemyAttachable;
        // The Equals(null) test also catches an attachable that is a destroyed Unity object still
        // held through the interface.
        if (attachable == null || attachable.Equals(null))
            return;

        _collisionController.DoCollisionAction(Variables.CollisionAction.AttachAny, new object[] { attachable });
    }

    public override void CommitPlayerEnterAction(PlayerReceptor playerReceptor)
    {
        IAttachable attachable = playerReceptor.PlayerAttachable;
        if (attachable == null || attachable.Equals(null))
            return;

        _collisionController.DoCollisionAction(Variables.CollisionAction.AttachAny, new object[] { attachable });
    }
}
