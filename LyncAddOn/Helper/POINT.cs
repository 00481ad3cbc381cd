/*
 * Mutable integer point that converts implicitly to and from System.Drawing.Point by copying X and
 * Y, so either type can be passed where the other is expected.
 */
namespace LyncAddOn.Helper
{
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }

        public static implicit operator System.Drawing.Point(POINT p)
        {
            return new System.Drawing.Point(p.X, p.Y);
        }

        public static implicit operator POINT(System.Drawing.Point p)
        {
            return new POINT(p.X, p.Y);
        }
    }
}
