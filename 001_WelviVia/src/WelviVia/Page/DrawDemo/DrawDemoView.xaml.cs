using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Drawing.Imaging;
using WelviVia.Page.P_LabelEdit;
using PelriRio.core;
using Stylet;
using ZXing;
using PelriRio;
using PelriRio.depend;
using PelriRio.Primitive;
using PelriRio.Element;
using WelviVia.cloud;
using System.Drawing.Drawing2D;
using WelviVia.UICommon.Controls.Expander;
using WelviVia.cloud.Bean;
using Newtonsoft.Json;
using System.Linq.Expressions;
using ImageViewer;
using PelriRio.Print;
using WelviVia.Page.P_PrinterMng;
using PelriRio.Utils;

namespace WelviVia.Page.DrawDemo
{
    public enum ImageProcessingEffect { Normal, Emboss, Sharpening, BlackAndWhite };
}
