using UnityEngine;

/// <summary>
/// Receives animation events from Orro clips and forwards them to its controller; method names must
/// match the events in the clips.
/// </summary>
public class OrroAnimationEvents : MonoBehaviour
{
   private OrroController _orroController;

   public void Init(OrroController orroController)
   {
      _orroController = orroController;
   }

   public void StartRoaming()
   {
      _orroController.StartRoamingStage();
   }

   public void StartWakeUpAudio() // Llamar para la animación de despertar - WakeUp
   {
      _orroController.PlayWakeUpAudio();
   }

   public void StartOpenMouthAudio() // Llamar para la animación de abrir la boca - OpenMouth
   {
      _orroController.PlayOpenMouthAudio();
   }

   public void StartChompAudio() // Llamar para la animación de cerrar la boca Chomp
   {
      _orroController.PlayChompAudio();
   }
}
