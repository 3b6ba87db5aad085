/*
 * Tracks whether the player overlaps an internal zone, an external zone, or both, and records
 * which zone was left last. LastActiveExternal changes only when the last remaining zone is
 * exited: leaving the external zone last sets it true, and leaving the internal zone last sets it
 * false.
 */
using UnityEngine;

public class WallProximityHandler : MonoBehaviour
{
    public bool EntityDetected => _playerInternalDetected || _playerExternalDetected;
    public bool LastActiveExternal { get; private set; }
    private bool _playerInternalDetected;
    private bool _playerExternalDetected;

    public void DetectEntity(bool isInternal)
    {
        if (isInternal)
            _playerInternalDetected = true;
        else
            _playerExternalDetected = true;
    }

    public void UnDetectEntity(bool isInternal)
    {
        if (isInternal)
        {
            _playerInternalDetected = false;
            if (!_playerExternalDetected)
                LastActiveExternal = false;
        }
        else
        {
            _playerExternalDetected = false;
            if (!_playerInternalDetected)
                LastActiveExternal = true;
        }
    }
}
