/*
 * Computes and evaluates cubic splines through control points given in ascending x order. A Spline
 * method first solves a tridiagonal system for the second derivative m at every point. Splint then
 * uses those m values with the same xa and ya to interpolate at any x. The two Spline variants
 * differ only in what the two bound values mean at the ends.
 */
using System;

namespace PelriRio.draws
{
    class TOrderCSpline
    {
        /// <summary>
        /// Binary search narrows low and high to adjacent points with xa[low] &lt;= x &lt;
        /// xa[high]. For points 0, 85, 128, 170, 255 and x = 100 it settles on 85 and 128, giving h
        /// 43, A about 0.651 and B about 0.349. It then adds the cubic term from m[low] and m[high]
        /// to the straight-line blend.
        /// </summary>
        public double Splint(double[] xa, double[] ya, double[] m, int n, double x)
        {
            int low = 0;
            int high = n - 1;
            while (high - low > 1)
            {
                int tmp = (high + low) >> 1;
                if (xa[tmp] > x)
                    high = tmp;
                else
                    low = tmp;
            }
            double h = Math.Abs(xa[high] - xa[low]);
            double A, B;
            A = (xa[high] - x) / h;
            B = (x - xa[low]) / h;
            return A * ya[low] + B * ya[high] + ((A * A * A - A) * m[low] + (B * B * B - B) * m[high]) * h * h / 6.0f;
        }

        /// <summary>
        /// Treats bound1 and bound2 as the slopes at the first and last point and solves all n rows
        /// by forward elimination (beta, gamma) followed by back substitution.
        /// </summary>
        public void Spline1(double[] xa, double[] ya, int n, out double[] m, double bound1, double bound2) //二阶导数法三对角方程组追赶法
        {
            double yp1 = bound1;
            double yp2 = bound2;
            double[] a = new double[n];
            double[] b = new double[n];
            double[] c = new double[n];
            double[] k1 = new double[n];
            double[] k2 = new double[n];
            double[] beta = new double[n];
            double[] gamma = new double[n];
            double[] H = new double[n];
            m = new double[n];
            for (int i = 0; i < n; i++)
            {
                b[i] = 2.0f;
            }
            for (int i = 0; i < n - 1; i++)
            {
                H[i] = xa[i + 1] - xa[i];
            }
            for (int i = 1; i < n - 1; i++)
            {
                a[i] = H[i - 1] / (H[i - 1] + H[i]);
            }
            a[n - 1] = 1.0f;
            c[0] = 1.0f;
            for (int i = 1; i < n - 1; i++)
            {
                c[i] = H[i] / (H[i - 1] + H[i]);
            }
            for (int i = 0; i < n - 1; i++)
            {
                k2[i] = (ya[i + 1] - ya[i]) / (xa[i + 1] - xa[i]);
            }
            k1[0] = 6.0f * (k2[0] - yp1) / H[0];
            k1[n - 1] = 6.0f * (yp2 - k2[n - 2]) / H[n - 2];
            for (int i = 1; i < n - 1; i++)
                k1[i] = 6.0f * (k2[i] - k2[i - 1]) / (H[i - 1] + H[i]);
            beta[0] = c[0] / b[0];
            for (int i = 1; i < n - 1; i++)
            {
                beta[i] = c[i] / (b[i] - a[i] * beta[i - 1]);
            }
            gamma[0] = k1[0] / b[0];
            for (int i = 1; i <= n - 1; i++)
            {
                gamma[i] = (k1[i] - a[i] * gamma[i - 1]) / (b[i] - a[i] * beta[i - 1]);
            }
            m[n - 1] = gamma[n - 1];
            for (int i = (n - 2); i >= 0; i--)
                m[i] = gamma[i] - beta[i] * m[i + 1];
        }

        /// <summary>
        /// Treats bound1 and bound2 as the second derivatives at the ends, fixes m[0] and m[n-1] to
        /// them, and solves only rows 1 to n-2. ImgProcess passes 0 for both, which gives a natural
        /// spline.
        /// </summary>
        public void Spline2(double[] xa, double[] ya, int n, out double[] m, double bound1, double bound2) //二阶导数法追赶法
        {
            double yp1 = bound1;
            double yp2 = bound2;
            double[] a = new double[n];
            double[] b = new double[n];
            double[] c = new double[n];
            double[] k1 = new double[n];
            double[] k2 = new double[n];
            double[] beta = new double[n];
            double[] gamma = new double[n];
            double[] H = new double[n];
            m = new double[n];
            for (int i = 0; i < n; i++)
            {
                b[i] = 2.0f;
            }
            for (int i = 0; i < n - 1; i++)
            {
                H[i] = xa[i + 1] - xa[i];
            }
            for (int i = 1; i < n - 1; i++)
            {
                // a and c weight the neighbouring second derivatives in row i, each a share of the
                // two adjacent gaps, so a[i] + c[i] = 1. The diagonal of 2 therefore dominates and
                // the elimination needs no pivoting; with gaps 85 and 43, a[1] is 85/128.
                a[i] = H[i - 1] / (H[i - 1] + H[i]);
            }
            a[n - 1] = 1.0f;
            c[0] = 1.0f;
            for (int i = 1; i < n - 1; i++)
            {
                c[i] = H[i] / (H[i - 1] + H[i]);
            }
            for (int i = 0; i < n - 1; i++)
            {
                k2[i] = (ya[i + 1] - ya[i]) / (xa[i + 1] - xa[i]);
            }
            // The right-hand side of row i is 6 times the change in slope across point i, divided
            // by the span of its two gaps.
            for (int i = 1; i < n - 1; i++)
                k1[i] = 6.0f * (k2[i] - k2[i - 1]) / (H[i - 1] + H[i]);
            // Moves the known end values to the right-hand side of the first and last interior
            // rows.
            k1[1] = k1[1] - a[1] * yp1;
            k1[n - 2] = k1[n - 2] - c[n - 2] * yp2;
            beta[1] = c[1] / b[1];
            for (int i = 2; i < n - 2; i++)
            {
                beta[i] = c[i] / (b[i] - a[i] * beta[i - 1]);
            }
            gamma[1] = k1[1] / b[1];
            for (int i = 2; i <= n - 2; i++)
            {
                gamma[i] = (k1[i] - a[i] * gamma[i - 1]) / (b[i] - a[i] * beta[i - 1]);
            }
            // Back substitution starts at the last interior row, whose gamma is already its
            // solution.
            m[n - 2] = gamma[n - 2];
            for (int i = (n - 3); i >= 1; i--)
                m[i] = gamma[i] - beta[i] * m[i + 1];
            m[0] = yp1;
            m[n - 1] = yp2;
        }
    }
}
