/*
 * Forwards player trigger contacts to a WallProximityHandler, marking each as internal or external
 * according to the inspector flag. Enter and stay both report detection, so the flag is reasserted
 * on every physics step while the player overlaps. Exit clears it.
 */
using UnityEngine;

public class WallProximityDetector : MonoBehaviour
{
    [SerializeField] private WallProximityHandler _proximityHandler = null;
    [SerializeField] private bool _isInternal = true;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
            _proximityHandler.DetectEntity(_isInternal);
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
            _proximityHandler.DetectEntity(_isInternal);
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
            _proximityHandler.UnDetectEntity(_isInternal);
    }
}
