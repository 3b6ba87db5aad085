/*
 * Plays a 3D sound of the set type and action at this object's position when PlayAnimationSound is
 * called, unless _playSound is turned off.
 */
using UnityEngine;

public class AnimationSoundEvent : MonoBehaviour
{
    [SerializeField] private bool _playSound = true;
    [SerializeField] private float _sqrRadius = 100;
    [SerializeField] private Variables.SFXTypes _sfxType = Variables.SFXTypes.Prop;
    [SerializeField] private Variables.SFXActions _sfxAction = Variables.SFXActions.Bounce;

    public void PlayAnimationSound()
    {
        if (!_playSound)
        {
            return;
        }

        // _sqrRadius is passed to the game manager unchanged, along with the current world
        // position.
        GameManager.instance.PlaySFX3DInPlayerRadius(_sfxType, _sfxAction, transform.position, _sqrRadius);
    }
}
