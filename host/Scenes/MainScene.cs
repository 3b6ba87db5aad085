// SCN_Main: placeholder until the scene is built.
namespace Host.Scenes
{
    public static partial class MainScene
    {
        public static void Build() { }
    }
}
