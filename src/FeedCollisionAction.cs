/*
 * Offers the owner as food. When another enemy or the player enters, its feedable is sent to the
 * owning collision controller as a FeedAny action.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionController))]
public class FeedCollisionAction : CollisionAction
{
    public override void CommitEnemyEnterAction(CollisionController collisionController)
    {
        IFeedable feedable = collisionController.EnemyFeedable;
        // A feedable that is missing or destroyed sends nothing.
        if (feedable == null || feedable.Equals(null))
            return;

        _collisionController.DoCollisionAction(Variables.CollisionAction.FeedAny, new object[] { feedable });
    }

    public override void CommitPlayerEnterAction(PlayerReceptor playerReceptor)
    {
        IFeedable feedable = playerReceptor.PlayerFeedable;
        if (feedable == null || feedable.Equals(null))
            return;

        _collisionController.DoCollisionAction(Variables.CollisionAction.FeedAny, new object[] { feedable });
    }
}
