/*
 * Declares a four-member enum of image processing effects.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Drawing.Imaging;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;
using Stylet;
using ZXing;
using PelriRio;
using PelriRio.Primitive;
using WelviVia.cloud;
using System.Drawing.Drawing2D;
using Newtonsoft.Json;
using System.Linq.Expressions;
using PelriRio.Print;
using PelriRio.Utils;

namespace WelviVia.Page.DrawDemo
{
    /// <summary>
    /// Normal is zero, so an unset field of this type holds Normal.
    /// </summary>
    public enum ImageProcessingEffect { Normal, Emboss, Sharpening, BlackAndWhite };
}
