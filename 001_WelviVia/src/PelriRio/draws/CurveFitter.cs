/*
 * Fits a four-parameter curve to five data points by Nelder-Mead simplex search, minimising the
 * sum of squared residuals. The constructor stores the data and seeds vertex 0 of the simplex.
 * doFit then reflects, expands, contracts or shrinks the simplex until the spread of residual sums
 * is tiny or the iteration limit is reached, restarting from the best vertex a set number of
 * times. Each simplex row holds four parameters followed by their residual sum, which sumResiduals
 * writes and order reads to pick the best, worst and next-worst rows. print reports the result
 * through getParams and the fit statistics.
 */
using System;

namespace PelriRio.draws
{
    /// <summary>
    /// Class CurveFitter
    /// </summary>
    public partial class CurveFitter
    {
        /// <summary>
        /// With alpha at -1 the trial point is center - (worst - center), the worst vertex mirrored
        /// through the centroid. Beta 0.5 halves distances from the centroid and gamma 2 doubles
        /// them.
        /// </summary>
        private static readonly double alpha = -1.0, beta = 0.5, gamma = 2.0; // reflection, contraction & extension coefficients
        private static readonly double root2 = 1.414214;

        /// <summary>
        /// With four parameters the limit is 500 * 4 * 4 = 8000 iterations.
        /// </summary>
        private const int IterFactor = 500; // maximum number of iterations = numIterFactor*numParams*numParams
        private const int Len = 5;
        private const int defaultRestarts = 2;
        private const int getNumParams = 4;
        /// <summary>
        /// Threshold for the relative gap between the best and worst residual sums.
        /// </summary>
        private static double maxError = 1.0e-10;// iteration stops when (2.0*(bestY-worstY))/(abs(worstY)+abs(bestY) + 1.0e-10) <= maxError

        private double[] xData, yData;  // data points
        private int numPoints;          // number of data points (5)
        private int numParams;          // number of parameters (4)
        private int numVertices;        // number of vertices in the simplex (numParams+1)
        /// <summary>
        /// Row indices into simp, set by order; they keep their previous values between calls to
        /// order.
        /// </summary>
        private int worst;              // worst vertex
        private int nextWorst;          // next worst vertex
        private int best;               // best vertex
        /// <summary>
        /// Five rows of five entries each: entries 0 to 3 are parameters and entry 4 is their
        /// residual sum.
        /// </summary>
        private double[][] simp;        // the vertices
        private double[] next;          // new vertex to be tested
        private int numIter;            // number of iterations completed
        private int maxIter;            // maximum number of iterations allowed
        /// <summary>
        /// doFit decrements this at each convergence and stops once it drops below zero.
        /// </summary>
        private int restarts;           // number of times to restart when a minimum is found
        private int nRestarts;          // number of restarts completed

        /// <summary>
        /// Initializes a new instance of the <see cref="CurveFitter"/> class.
        /// </summary>
        /// <param name="xData">The x data.</param>
        /// <param name="yData">The y data.</param>
        public CurveFitter(double[] xData, double[] yData)
        {
            this.xData = xData;
            this.yData = yData;
            // Exactly five points and four parameters are assumed. Both arrays need at least five
            // entries, and the first and fifth points are taken as the ends of the data range.
            this.numPoints = 5;
            this.numParams = 4;
            this.numVertices = numParams + 1;
            simp = new double[numVertices][];
            for (int i = 0; i < numVertices; i++)
            {
                simp[i] = new double[numVertices];
            }
            next = new double[numVertices];

            double minX, minY, maxX, maxY, MidX, slope;
            minX = xData[0];
            minY = yData[0];
            maxX = xData[numPoints - 1];
            maxY = yData[numPoints - 1];

            MidX = (minX + maxX) / 2;
            slope = maxX - minX != 0 ? (maxY - minY) / (maxX - minX) : 1.0;

            // maxIter is still zero here, so it is always set to 8000.
            if (maxIter == 0)
                maxIter = IterFactor * numParams * numParams;
            restarts = defaultRestarts;
            nRestarts = 0;
            // Per print's formula y = d+(a-d)/(1+(x/c)^b), vertex 0 starts with a at the first y,
            // b at 1, c at the middle of the x range and d at the last y. The constructor does not
            // fill its residual entry.
            simp[0][0] = minY;
            simp[0][1] = 1.0;
            simp[0][2] = MidX;
            simp[0][3] = maxY;
        }

        /// <summary>
        /// Performs the curve fit.
        /// </summary>
        public void doFit()
        {
            // Vertex 0, seeded by the constructor, is passed to restart before the loop begins.
            restart(0);
            numIter = 0;
            bool done = false;
            // Sized by the constant 4, so it must match numParams.
            double[] center = new double[getNumParams]; // calculate the center of simp not including the worst point
            while (!done)
            {
                numIter++;
                for (int j = 0; j < numParams; j++)
                {
                    center[j] = 0.0;
                }

                for (int i = 0; i < numVertices; i++)
                {
                    if (i != worst)
                    {
                        for (int j = 0; j < numParams; j++)
                        {
                            center[j] += simp[i][j];
                        }
                    }
                }

                for (int j = 0; j < numParams; j++)
                {
                    // Four vertices remain after excluding the worst, so dividing by numParams
                    // gives their mean.
                    center[j] /= numParams;
                    // For example, center 2 and worst 5 give next = 2 + -1 * (5 - 2) = -1.
                    next[j] = center[j] + alpha * (simp[worst][j] - center[j]); // find reflected vertex
                }
                // sumResiduals stores the trial's residual sum in next[4], which the comparisons
                // below read.
                sumResiduals(next);

                // The reflected point first replaces the worst row, so simp[worst] now holds it.
                // The expansion then doubles its distance from the centroid and is kept only if
                // its sum is no larger than the reflected point's.
                if (next[numParams] <= simp[best][numParams]) // if the reflected vertex is better than the best, then try
                {                                             // expanding it by the extension coef.
                    newVertex();
                    for (int j = 0; j < numParams; j++)
                    {
                        next[j] = center[j] + gamma * (simp[worst][j] - center[j]);
                    }
                    sumResiduals(next);
                    if (next[numParams] <= simp[worst][numParams])
                    {
                        newVertex();
                    }
                }
                else if (next[numParams] <= simp[nextWorst][numParams])
                {
                    newVertex();
                }
                else
                {
                    // Otherwise the point halfway between the centroid and the worst vertex is
                    // tried.
                    for (int j = 0; j < numParams; j++)
                    {
                        next[j] = center[j] + beta * (simp[worst][j] - center[j]);
                    }
                    sumResiduals(next);
                    if (next[numParams] <= simp[nextWorst][numParams])
                    {
                        newVertex();
                    }
                    else
                    {
                        // If the contraction also fails, every vertex except the best moves
                        // halfway toward the best, residual entry included. sumResiduals then
                        // recomputes that entry.
                        for (int i = 0; i < numVertices; i++)
                        {
                            if (i != best)
                            {
                                for (int j = 0; j < numVertices; j++)
                                {
                                    simp[i][j] = beta * (simp[i][j] + simp[best][j]);
                                }
                                sumResiduals(simp[i]);
                            }
                        }
                    }
                }
                // Re-ranks the rows after any replacement, so the convergence test and the next
                // iteration use the current best and worst.
                order();
                // Relative spread of the residual sums: best 2.0 and worst 2.5 give 2 * 0.5 / 4.5
                // ≈ 0.22. The 1e-10 term keeps the division finite when both sums are zero.
                double error = 2.0 * Math.Abs(simp[best][numParams] - simp[worst][numParams]) / (Math.Abs(simp[best][numParams]) + Math.Abs(simp[worst][numParams]) + 1e-10);
                // The iteration limit is checked first and ends the fit even without convergence.
                // On convergence one restart is spent, and the search restarts around the best
                // vertex until the count drops below zero.
                if (numIter >= maxIter)
                {
                    done = true;
                }
                else if (error < maxError)
                {
                    restarts--;
                    if (restarts < 0)
                    {
                        done = true;
                    }
                    else
                    {
                        restart(best);
                    }
                }
            }
        } // fit

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <returns>System.Double[].</returns>
        public double[] getParams()
        {
            // Returns the best row itself, not a copy, so entry 4 holds its residual sum and any
            // change to it alters the simplex.
            order();
            return simp[best];
        }

        /// <summary>
        /// Gets the residuals.
        /// </summary>
        /// <returns>System.Double[].</returns>
        private double[] getResiduals()
        {
            double[] p = getParams();
            double[] residuals = new double[numPoints];
            for (int i = 0; i < numPoints; i++)
            {
                // Each residual is observed minus fitted, with f evaluated at the best parameters.
                residuals[i] = yData[i] - f(p, xData[i]);
            }
            return residuals;
        } // getResiduals()

        /// <summary>
        /// Gets the sum residuals SQR.
        /// </summary>
        /// <returns>System.Double.</returns>
        private double getSumResidualsSqr()
        {
            // The residual sum is already stored in entry 4 of the best row, so nothing is
            // recomputed.
            double[] p = getParams();
            return p[numParams];
        }

        /// <summary>
        /// Gets the sd.
        /// </summary>
        /// <returns>System.Double.</returns>
        private double getSD()
        {
            double[] r = getResiduals();
            int n = 5;
            double sum = 0.0, sum2 = 0.0;
            for (int i = 0; i < n; i++)
            {
                sum += r[i];
                sum2 += r[i] * r[i];
            }
            // Sample standard deviation of the five residuals. Residuals 1, -1, 1, -1, 0 give sum
            // 0, sum2 4 and sqrt(20 / 5 / 4) = 1.
            return Math.Sqrt((n * sum2 - sum * sum) / n / (n - 1.0));
        }

        /// <summary>
        /// Gets the R squared.
        /// </summary>
        /// <returns>System.Double.</returns>
        private double getRSquared()
        {
            double sum = 0.0, mean, sumMeanDiffSqr, rSquared = 0;
            for (int i = 0; i < numPoints; i++)
            {
                sum += yData[i];
            }
            mean = sum / numPoints;

            sumMeanDiffSqr = 0.0;
            for (int i = 0; i < numPoints; i++)
            {
                sumMeanDiffSqr += sqr(yData[i] - mean);
            }

            // When all y values are equal the total variation is zero, and 0 is returned instead
            // of dividing by it.
            if (sumMeanDiffSqr > 0.0)
            {
                // R squared is one minus the residual sum of squares over the total sum of
                // squares.
                rSquared = 1.0 - getSumResidualsSqr() / sumMeanDiffSqr;
            }
            return rSquared;
        } // getRSquared

        /// <summary>
        /// Prints this instance.
        /// </summary>
        public void print()
        {
            Console.WriteLine("\nFormula: y = d+(a-d)/(1+(x/c)^b)");
            Console.WriteLine("\nNumber of iterations: " + getIterations() + " (" + getMaxIterations() + ")");
            Console.WriteLine("\nNumber of restarts: " + (nRestarts - 1) + " (" + defaultRestarts + ")");
            Console.WriteLine("\nSum of residuals squared: " + getSumResidualsSqr());
            Console.WriteLine("\nStandard deviation: " + getSD());
            Console.WriteLine("\nR^2: " + getRSquared());
            Console.WriteLine("\nParameters:");
            // Parameters are labelled a to d in row order, matching the formula printed above.
            char parameterName = 'a';
            var parameters = getParams();
            for (int i = 0; i < numParams; i++)
            {
                Console.WriteLine("\n  " + parameterName + " = " + parameters[i]);
                parameterName++;
            }
        }


        //-------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Squares the specified d.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns>System.Double.</returns>
        private double sqr(double d)
        {
            return d * d;
        } // sqr()

        /// <summary>
        /// Sums the residuals.
        /// </summary>
        /// <param name="x">The x.</param>
        private void sumResiduals(double[] x)
        {
            // Entry numParams is reset and then accumulates the squared errors over all five
            // points, so the row passed in is changed in place.
            x[numParams] = 0.0;
            for (int i = 0; i < numPoints; ++i)
            {
                x[numParams] += Math.Pow(f(x, xData[i]) - yData[i], 2);
            }
        }

        /// <summary>
        /// News the vertex.
        /// </summary>
        private void newVertex()
        {
            for (int i = 0; i < numVertices; i++)
            {
                // Copies every entry, residual sum included, over the worst row; the worst index
                // itself is updated later by order.
                simp[worst][i] = next[i];
            }
        }

        /// <summary>
        /// Orders this instance.
        /// </summary>
        private void order()
        {
            // best and worst start from their previous values, so only strictly better or worse
            // rows move them, and ties keep the earlier choice.
            for (int i = 0; i < numVertices; i++)
            {
                if (simp[i][numParams] < simp[best][numParams])
                {
                    best = i;
                }
                if (simp[i][numParams] > simp[worst][numParams])
                {
                    worst = i;
                }
            }
            // Starting from best, the highest sum among the rows other than worst becomes
            // nextWorst.
            nextWorst = best;
            for (int i = 0; i < numVertices; i++)
            {
                if (i != worst)
                {
                    if (simp[i][numParams] > simp[nextWorst][numParams])
                    {
                        nextWorst = i;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the iterations.
        /// </summary>
        /// <returns>System.Int32.</returns>
        private int getIterations()
        {
            return numIter;
        } // getIterations()

        /// <summary>
        /// Gets the maximum iterations.
        /// </summary>
        /// <returns>System.Int32.</returns>
        private int getMaxIterations()
        {
            return maxIter;
        } // getMaxIterations()
    }
}
