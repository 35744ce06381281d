// Stand-in for Unity's Screen: the window's size and full-screen flag, set through SetResolution; nothing is shown.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() { return width + " x " + height; }
    }

    public static class Screen
    {
        // Stand-in-only: the display's modes, smallest first, up to 1920x1080.
        static readonly int[,] s_Modes = { { 1024, 576 }, { 1152, 648 }, { 1280, 720 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };

        static Screen()
        {
            Engine.WorldReset += () => { width = 1920; height = 1080; fullScreen = true; };
        }

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        public static Resolution[] resolutions
        {
            get
            {
                var list = new Resolution[s_Modes.GetLength(0)];
                for (int i = 0; i < list.Length; i++) list[i] = new Resolution { width = s_Modes[i, 0], height = s_Modes[i, 1] };
                return list;
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // Width, height and full-screen change at once here; Unity applies a resolution switch
            // only after the current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}
