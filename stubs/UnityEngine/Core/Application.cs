// Stand-in for Unity's Application, Screen and Cursor.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer, LinuxPlayer, OSXPlayer, WindowsEditor, LinuxEditor, Android, IPhonePlayer }

    public static class Application
    {
        public static bool isEditor { get; set; }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static bool fullScreen { get; set; } = true;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
