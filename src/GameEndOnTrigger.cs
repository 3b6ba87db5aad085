/*
 * Ends the game, passing this transform, when a Player-tagged collider enters.
 */
using Variables;
using UnityEngine;

public class GameEndOnTrigger : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag.Equals("Player")) GameManager.instance.EndGame(transform);
    }
}
