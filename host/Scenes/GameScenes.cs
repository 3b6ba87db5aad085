// The scenes the host registers: each builds in code the objects its scene file would hold.
using UnityEngine.SceneManagement;

namespace Host.Scenes
{
    public static class GameScenes
    {
        public static readonly string[] Names = { "MainMenu", "SCN_Main", "EndingScene" };

        public static void RegisterAll()
        {
            SceneManager.Register("MainMenu", MainMenuScene.Build);
            SceneManager.Register("SCN_Main", MainScene.Build);
            SceneManager.Register("EndingScene", EndingScene.Build);
        }
    }
}
