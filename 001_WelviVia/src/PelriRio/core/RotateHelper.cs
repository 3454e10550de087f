/*
 * Rotates a point around a centre by an angle in radians by working in polar form relative to that
 * centre.
 */
using System;

namespace PelriRio.core
{
    public partial class RotateHelper
    {
        public struct Point
        {
            public double mx, my;
            public Point(double x, double y)
            {
                mx = x; my = y;
            }
            public readonly double DistanceTo(Point p)
            {
                return Math.Sqrt((p.mx - mx) * (p.mx - mx) + (p.my - my) * (p.my - my));
            }
            public override string ToString()
            {
                return "Point (" + mx.ToString("#0.000") + "," + my.ToString("#0.000") + ')';
            }
        }

        /// <summary>
        /// Moves P so that A is the origin, keeps the distance, and takes the angle RadPOX returns
        /// for the offset. It subtracts rad for clockwise and adds it otherwise, then rebuilds the
        /// point with cos and sin and moves it back by A. The distance stays the same.
        /// </summary>
        public static Point RotatePoint(Point P, Point A, double rad, bool isClockwise = true)
        {
            Point AP = new Point(P.mx - A.mx, P.my - A.my);
            double dist = AP.DistanceTo(new Point(0, 0));
            double rad_P0 = RadPOX(AP.mx, AP.my);
            double rad_ROT = rad_P0 - (isClockwise ? 1 : -1) * rad;
            Point APROT = new Point(dist * Math.Cos(rad_ROT), dist * Math.Sin(rad_ROT));
            Point ptRsp = new Point(APROT.mx + A.mx, APROT.my + A.my);
            return ptRsp;
        }
    }
}
