/*
 * Reports the player and other enemies to the owning collision controller. Enter and stay events
 * both send a Detect action and exit sends the matching Undetect action. Player events use the
 * collision hooks and enemy events use the trigger hooks. Each action passes the receptor or
 * collision controller that was seen.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionController))]
public class DetectSurroundingsCollisionAction : CollisionAction
{

    public override void CommitPlayerEnterAction(PlayerReceptor playerReceptor)
    {
        _collisionController.DoCollisionAction(Variables.CollisionAction.DetectPlayer, new object[] { playerReceptor });
    }

    /// <summary>
    /// Stay resends the same action as enter, so the receiver keeps getting detections for as long
    /// as contact lasts.
    /// </summary>
    public override void CommitPlayerStayAction(PlayerReceptor playerReceptor)
    {
        _collisionController.DoCollisionAction(Variables.CollisionAction.DetectPlayer, new object[] { playerReceptor });
    }

    public override void CommitPlayerExitAction(PlayerReceptor playerReceptor)
    {
        _collisionController.DoCollisionAction(Variables.CollisionAction.UndetectPlayer, new object[] { playerReceptor });
    }

    public override void CommitEnemyEnterTriggerAction(CollisionController collisionController)
    {
        _collisionController.DoCollisionAction(Variables.CollisionAction.DetectEnemy, new object[] { collisionController });
    }

    public override void CommitEnemyStayTriggerAction(CollisionController collisionController)
    {
        _collisionController.DoCollisionAction(Variables.CollisionAction.DetectEnemy, new object[] { collisionController });
    }

    public override void CommitEnemyExitTriggerAction(CollisionController collisionController)
    {
        _collisionController.DoCollisionAction(Variables.CollisionAction.UndetectEnemy, new object[] { collisionController });
    }
}
