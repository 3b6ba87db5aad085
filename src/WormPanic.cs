/*
 * Turns the animator's "Calm" bool off while the player is inside this trigger and back on when
 * the player leaves. It also plays positional sound effects of the Prop type through GameManager.
 * PlayHideSound uses the down action and PlayShowSound the up action.
 */
using UnityEngine;

public class WormPanic : MonoBehaviour
{
    [SerializeField] private Animator myAnimationController = null;

    [SerializeField] private Variables.SFXActions _sfxDownAction = Variables.SFXActions.CollideRock;
    [SerializeField] private Variables.SFXActions _sfxUpAction = Variables.SFXActions.RegenRock;

    [SerializeField] private float _sqrRadius = 45f;
    [SerializeField] private bool _useRadius = false;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            myAnimationController.SetBool("Calm", false);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            myAnimationController.SetBool("Calm", true);
        }
    }

    public void PlayHideSound()
    {
        // With _useRadius set, the call goes through the player-radius variant and passes
        // _sqrRadius unchanged. Otherwise the sound plays at this position with no distance
        // argument.
        if (_useRadius)
            GameManager.instance.PlaySFX3DInPlayerRadius(Variables.SFXTypes.Prop, _sfxDownAction, transform.position, _sqrRadius);
        else
            GameManager.instance.PlaySFX3D(Variables.SFXTypes.Prop, _sfxDownAction, transform.position);
    }

    public void PlayShowSound()
    {
        if (_useRadius)
            GameManager.instance.PlaySFX3DInPlayerRadius(Variables.SFXTypes.Prop, _sfxUpAction, transform.position, _sqrRadius);
        else
            GameManager.instance.PlaySFX3D(Variables.SFXTypes.Prop, _sfxUpAction, transform.position);
    }
}
