/*
 * Raises its configured game event through the LevelController when a Player-tagged collider
 * enters, then destroys itself if set to fire once; Init must supply the controller first.
 */
using Variables;
using UnityEngine;

public class GameEventTrigger : MonoBehaviour
{
    [SerializeField] private bool _doOnce = true;
    [SerializeField] private GameTriggers _eventToTrigger;

    private LevelController _levelController;

    public void Init(LevelController levelController)
    {
        _levelController = levelController;
    }

    private void TriggerEvent()
    {
        if (_eventToTrigger != GameTriggers.None)
            _levelController.TriggerGameEvent(_eventToTrigger);

        if (_doOnce) Destroy(gameObject);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player") TriggerEvent();
    }
}
