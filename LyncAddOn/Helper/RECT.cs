using System.Runtime.InteropServices;

namespace LyncAddOn.Helper
{
    /// <summary>
    /// A native window rectangle, edges in screen pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public int Width
        {
            get { return Right - Left; }
        }

        public int Height
        {
            get { return Bottom - Top; }
        }
    }
}
