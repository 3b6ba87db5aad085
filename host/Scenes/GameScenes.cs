// The scenes the host registers: each builds in code the objects its scene file would hold.
using System;
using System.Linq;
using UnityEngine.SceneManagement;

namespace Host.Scenes
{
    public static class GameScenes
    {
        static readonly (string Name, Action Build)[] Scenes =
        {
            ("MainMenu", MainMenuScene.Build),
            ("SCN_Main", MainScene.Build),
            ("EndingScene", EndingScene.Build),
        };

        public static readonly string[] Names = Scenes.Select(s => s.Name).ToArray();

        public static void RegisterAll()
        {
            foreach (var scene in Scenes) SceneManager.Register(scene.Name, scene.Build);
        }
    }
}
