using System.Windows;

namespace PelriRio.Util
{
    // Plane geometry of the label editor's hit tests.
    public static class D2Util
    {
        // Whether p lies inside or on the convex quadrangle a-b-c-d, its corners given in order.
        public static bool InQuadrangle(Point a, Point b, Point c, Point d, Point p)
        {
            double c1 = Cross(a, b, p), c2 = Cross(b, c, p), c3 = Cross(c, d, p), c4 = Cross(d, a, p);
            return (c1 >= 0 && c2 >= 0 && c3 >= 0 && c4 >= 0) || (c1 <= 0 && c2 <= 0 && c3 <= 0 && c4 <= 0);
        }

        static double Cross(Point a, Point b, Point p) => (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);
    }
}
