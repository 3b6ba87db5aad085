/*
 * Counts the colliders overlapping this 2D trigger. On each enter or exit it sets IsTriggered and
 * passes its ambience state to the audio controller. Init must run before the first overlap.
 */
using UnityEngine;

public class AmbienceTrigger : MonoBehaviour
{
    // ATTRIBUTES   
    public bool IsTriggered { get; private set; }

    private AudioController _audioController;
    private Variables.AmbienceTriggerState _ambienceTrigger;
    private int _colliderCount;

    // PUBLIC METHODS
    public void Init(AudioController audioController, Variables.AmbienceTriggerState ambienceTrigger)
    {
        _audioController = audioController;
        _ambienceTrigger = ambienceTrigger;
    }

    private void OnTriggerEnter2D(Collider2D player)
    {
        _colliderCount++;
        UpdateState();
    }

    private void OnTriggerExit2D(Collider2D player)
    {
        _colliderCount--;
        UpdateState();
    }

    private void UpdateState()
    {
        // A count below zero matches neither branch, so nothing updates.
        if (_colliderCount == 0)
        {
            IsTriggered = false;
            _audioController.UpdateAmbienceState(_ambienceTrigger);
        }
        else if (_colliderCount > 0)
        {
            IsTriggered = true;
            _audioController.UpdateAmbienceState(_ambienceTrigger);
        }
    }
}
