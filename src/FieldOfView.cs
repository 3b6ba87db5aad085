using UnityEngine;

/// <summary>
/// The player's view: PlayerController sets its radius as the stage and danger change.
/// </summary>
public class FieldOfView : MonoBehaviour
{
    public float viewRadius;
}
