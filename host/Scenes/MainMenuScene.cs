// MainMenu: placeholder until the scene is built.
namespace Host.Scenes
{
    public static class MainMenuScene
    {
        public static void Build() { }
    }
}
