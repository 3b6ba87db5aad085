/*
 * Turns extra enter and exit events tagged OrroStuck into an OrroStuck action, carrying true on
 * enter and false on exit. Other tags are ignored.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionController))]
public class OrroStuckCollisionAction : CollisionAction
{
    public override void CommitExtraEnterAction(string tag)
    {
        if (tag.Equals("OrroStuck"))
            _collisionController.DoCollisionAction(Variables.CollisionAction.OrroStuck, new object[] { true });
    }

    public override void CommitExtraExitAction(string tag)
    {
        if (tag.Equals("OrroStuck"))
            _collisionController.DoCollisionAction(Variables.CollisionAction.OrroStuck, new object[] { false });
    }
}
