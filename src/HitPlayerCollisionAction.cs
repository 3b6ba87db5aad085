/*
 * While active, applies a hit to an entering player using this object's position, the hit force,
 * the damage stage limit and the damage flag. It then reports a HitPlayer action with the vector
 * from here to the player.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionController))]
public class HitPlayerCollisionAction : CollisionAction
{
    [SerializeField]
    private float _hitForce = 10.0f;

    [SerializeField]
    private Variables.StageState _damageUntilState = Variables.StageState.Infant;

    [SerializeField]
    private bool _dealDamage = true;

    public override void CommitPlayerEnterAction(PlayerReceptor playerReceptor)
    {
        if (!_isActive)
            return;

        playerReceptor.ApplyHit(transform.position, _damageUntilState, _hitForce, _dealDamage);
        _collisionController.DoCollisionAction(Variables.CollisionAction.HitPlayer, new object[] { playerReceptor.transform.position - transform.position });
    }
}
