/*
 * When an entering enemy matches the combined Gump or GumpS creature mask, sends a GumpCollision
 * action with no arguments.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionController))]
public class HitGumpCollisionAction : CollisionAction
{
    public override void CommitEnemyEnterAction(CollisionController collisionController)
    {
        if(collisionController.IsEnemyOfType(Variables.Creatures.Gump | Variables.Creatures.GumpS))
            _collisionController.DoCollisionAction(Variables.CollisionAction.GumpCollision, System.Array.Empty<object>());
    }
}
