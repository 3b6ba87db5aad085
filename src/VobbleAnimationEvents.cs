/*
 * Passes the attack and finish-attack animation events on to the VobbleController stored by Init,
 * which must run before either event fires.
 */
using UnityEngine;

public class VobbleAnimationEvents : MonoBehaviour
{
    private VobbleController _vobbleController;

    public void Init(VobbleController vobbleController)
    {
        _vobbleController = vobbleController;
    }

    public void AttackEvent()
    {
        _vobbleController.Attack();
    }

    public void FinishAttackEvent()
    {
        _vobbleController.FinishAttack();
    }
}
