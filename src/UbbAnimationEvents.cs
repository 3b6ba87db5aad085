/*
 * Passes an animation event on to the UbbController that Init stored, which makes it bounce.
 */
using UnityEngine;

public class UbbAnimationEvents : MonoBehaviour
{
   private UbbController _ubbController;

   public void Init(UbbController ubbController)
   {
      _ubbController = ubbController;
   }

   public void BounceEvent()
   {
      _ubbController.BounceAttached();
   }
}
