using System;

namespace PelriRio.draws
{
    public partial class CurveFitter
    {
        /// <summary>
        /// Formula y = d+(a-d)/(1+(x/c)^b) with p = {a, b, c, d}.
        /// </summary>
        public double f(double[] p, double x)
        {
            return p[3] + (p[0] - p[3]) / (1.0 + Math.Pow(x / p[2], p[1]));
        }

        /// <summary>
        /// Rebuilds the simplex around vertex n: it becomes vertex 0 and the others are offset from it
        /// by a regular simplex whose steps are a tenth of each parameter (at least 0.1).
        /// </summary>
        private void restart(int n)
        {
            for (int i = 0; i < numParams; i++)
            {
                simp[0][i] = simp[n][i];
            }
            sumResiduals(simp[0]);
            for (int i = 0; i < numParams; i++)
            {
                double step = Math.Max(Math.Abs(simp[0][i]) * 0.1, 0.1);
                double p = step * (Math.Sqrt(numVertices) + numParams - 1) / (numParams * root2);
                double q = step * (Math.Sqrt(numVertices) - 1) / (numParams * root2);
                for (int v = 1; v < numVertices; v++)
                {
                    simp[v][i] = simp[0][i] + (v - 1 == i ? p : q);
                }
            }
            for (int v = 1; v < numVertices; v++)
            {
                sumResiduals(simp[v]);
            }
            best = worst = nextWorst = 0;
            order();
            nRestarts++;
        }
    }
}
