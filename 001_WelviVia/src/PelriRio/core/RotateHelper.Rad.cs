using System;

namespace PelriRio.core
{
    public partial class RotateHelper
    {
        /// <summary>
        /// 点(x,y)与 X 轴正向的夹角(弧度)
        /// </summary>
        public static double RadPOX(double x, double y)
        {
            return Math.Atan2(y, x);
        }
    }
}
