/*
 * When an entering enemy is a Vobble, sends a VobbleCollision action carrying the vector from this
 * object to that enemy.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionController))]
public class HitVobbleCollisionAction : CollisionAction
{
    public override void CommitEnemyEnterAction(CollisionController collisionController)
    {
        if (collisionController.IsEnemyOfType(Variables.Creatures.Vobble))
            _collisionController.DoCollisionAction(Variables.CollisionAction.VobbleCollision, new object[] { collisionController.transform.position - transform.position });
    }
}
