/*
 * Counts the colliders overlapping this 2D trigger. On each enter or exit it sets IsTriggered and
 * passes its music state to the audio controller. Init must run before the first overlap.
 */
using UnityEngine;

public class MusicTrigger : MonoBehaviour
{
    // ATTRIBUTES   
    public bool IsTriggered { get; private set; }

    private AudioController _audioController;
    private Variables.MusicTriggerState _musicTrigger;
    private int _colliderCount;

    // PUBLIC METHODS
    public void Init(AudioController audioController, Variables.MusicTriggerState musicTrigger)
    {
        _audioController = audioController;
        _musicTrigger = musicTrigger;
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

    // PRIVATE METHODS
    private void UpdateState()
    {
        // A count below zero matches neither branch, so nothing updates.
        if (_colliderCount == 0)
        {
            IsTriggered = false;
            _audioController.UpdateMusicState(_musicTrigger);
        }
        else if (_colliderCount > 0)
        {
            IsTriggered = true;
            _audioController.UpdateMusicState(_musicTrigger);
        }
    }
}
