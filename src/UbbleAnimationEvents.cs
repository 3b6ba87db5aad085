/*
 * Passes the bounce animation event on to the UbbleController that Init stored; Init must run
 * first.
 */
using UnityEngine;

public class UbbleAnimationEvents : MonoBehaviour
{
   private UbbleController _ubbleController;

   public void Init(UbbleController ubbleController)
   {
      _ubbleController = ubbleController;
   }

   public void BounceEvent()
   {
      _ubbleController.BounceAttached();
   }
}
