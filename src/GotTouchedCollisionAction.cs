/*
 * Whenever the player enters, sends a GotTouched action carrying the player's world position.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionController))]
public class GotTouchedCollisionAction : CollisionAction
{
    public override void CommitPlayerEnterAction(PlayerReceptor playerReceptor)
    {
        _collisionController.DoCollisionAction(Variables.CollisionAction.GotTouched, new object[] { playerReceptor.transform.position });
    }
}
