/*
 * Routes Unity's 2D collision and trigger callbacks to every CollisionAction component on the same
 * object. Which Commit method is called depends on what the other collider carries. Init gathers
 * those components and hands each one this controller. Start calls Init with no enemy if nothing
 * has set an enemy yet. An optional EnemyController supplies the creature type and the attachable
 * and feedable interfaces, and receives DoCollisionAction. Without one, the type reads as Spike
 * and DoCollisionAction does nothing.
 */
using UnityEngine;

public class CollisionController : MonoBehaviour
{
    public Variables.Creatures CreatureType
    {
        get
        {
            if(_enemyController == null)
            {
                return Variables.Creatures.Spike;
            }
            return _enemyController.CreatureType;
        }
    }

    public IAttachable EnemyAttachable { get => _enemyController; }
    public IFeedable EnemyFeedable { get => _enemyController; }

    /// <summary>
    /// Creature types are tested as bit flags. The result is true when the two values share any set
    /// bit, so a mask of several types matches any one of them.
    /// </summary>
    public bool IsEnemyOfType(Variables.Creatures creatureType)
    {
        return ((CreatureType & creatureType) != 0);
    }

    private EnemyController _enemyController;
    private CollisionAction[] _collisionActions;

    private void Start()
    {
        // Solo si es un objeto como el suelo, que no necesita padres (muro y objetos) - OJO CON LAS TOXINAS 
        if (_enemyController == null)
        {
            // An EnemyController that has already called Init skips this. One that calls Init
            // after Start simply gathers the actions again and passes itself to each.
            Init(null);
        }
    }

    public void Init(EnemyController enemyController)
    {
        _enemyController = enemyController;

        _collisionActions = GetComponents<CollisionAction>();
        for (int i = 0, count = _collisionActions.Length; i < count; i++)
        {
            _collisionActions[i].Init(this);
        }
    }

    /// <summary>
    /// Solid contacts reach the actions only when the other collider has its own
    /// CollisionController. The actions receive that other controller, not this one.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        CollisionController collisionController = collision.collider.GetComponent<CollisionController>();
        if (collisionController != null)
        {

            for (int i = 0, count = _collisionActions.Length; i < count; i++)
            {
                _collisionActions[i].CommitEnemyEnterAction(collisionController);
            }
        }
    }

    /// <summary>
    /// The checks run in a fixed order and stop at the first match. A PlayerReceptor wins over a
    /// CollisionController, and only colliders with neither fall through to the tag-based extra
    /// action.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collider)
    {
        PlayerReceptor playerReceptor = collider.GetComponent<PlayerReceptor>();
        if (playerReceptor != null)
        {
            for (int i = 0, count = _collisionActions.Length; i < count; i++)
            {
                _collisionActions[i].CommitPlayerEnterAction(playerReceptor);
            }
            return;
        }

        CollisionController collisionController = collider.GetComponent<CollisionController>();
        if (collisionController != null)
        {

            for (int i = 0, count = _collisionActions.Length; i < count; i++)
            {
                _collisionActions[i].CommitEnemyEnterTriggerAction(collisionController);
            }
            return;
        }

        for (int i = 0, count = _collisionActions.Length; i < count; i++)
        {
            _collisionActions[i].CommitExtraEnterAction(collider.gameObject.tag);
        }

    }

    /// <summary>
    /// Uses the same priority as enter, but a collider with neither component is ignored here,
    /// because there is no tag-based stay action.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collider)
    {
        PlayerReceptor playerReceptor = collider.GetComponent<PlayerReceptor>();
        if (playerReceptor != null)
        {
            for (int i = 0, count = _collisionActions.Length; i < count; i++)
            {
                _collisionActions[i].CommitPlayerStayAction(playerReceptor);
            }
            return;
        }

        CollisionController collisionController = collider.GetComponent<CollisionController>();
        if (collisionController != null)
        {

            for (int i = 0, count = _collisionActions.Length; i < count; i++)
            {
                _collisionActions[i].CommitEnemyStayTriggerAction(collisionController);
            }
        }
    }

    /// <summary>
    /// Follows the enter order and ends with the tag-based extra exit action.
    /// </summary>
    private void OnTriggerExit2D(Collider2D collider)
    {
        PlayerReceptor playerReceptor = collider.GetComponent<PlayerReceptor>();
        if (playerReceptor != null)
        {
            for (int i = 0, count = _collisionActions.Length; i < count; i++)
            {
                _collisionActions[i].CommitPlayerExitAction(playerReceptor);
            }
            return;
        }

        CollisionController collisionController = collider.GetComponent<CollisionController>();
        if (collisionController != null)
        {

            for (int i = 0, count = _collisionActions.Length; i < count; i++)
            {
                _collisionActions[i].CommitEnemyExitTriggerAction(collisionController);
            }
            return;
        }

        for (int i = 0, count = _collisionActions.Length; i < count; i++)
        {
            _collisionActions[i].CommitExtraExitAction(collider.gameObject.tag);
        }

    }
    /// <summary>
    /// Passes the action to the owning enemy. Objects set up without one drop the action and its
    /// arguments.
    /// </summary>
    public void DoCollisionAction(Variables.CollisionAction action, params object[] list)
    {
        if(_enemyController == null) // Esto probablemente este bien solo para walls esta comprobación
        {
            return;
        }
        _enemyController.DoCollisionAction(action, list);
    }
}
