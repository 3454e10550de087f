using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PelriRio.Print.Channel;

namespace PelriRio.Print
{
    /// <summary>
    /// Settings of a USB or Bluetooth printer (density, speed, quality, gap type), kept on its
    /// channel for the next print through it.
    /// </summary>
    public class WpfT20Setting : Window
    {
        public WpfT20Setting(BRAVATIXChannelBase channel)
        {
            Title = channel.PrinterName;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var grid = new UniformGrid { Columns = 2, Margin = new Thickness(8) };
            TextBox density = AddRow(grid, "浓度", channel.PrintDensity);
            TextBox speed = AddRow(grid, "速度", channel.PrintSpeed);
            TextBox quality = AddRow(grid, "质量", channel.PrintQuality);
            TextBox gap = AddRow(grid, "纸张类型", channel.GapType);
            var ok = new Button { Content = "确定", IsDefault = true };
            ok.Click += (s, e) =>
            {
                channel.PrintDensity = Read(density, channel.PrintDensity);
                channel.PrintSpeed = Read(speed, channel.PrintSpeed);
                channel.PrintQuality = Read(quality, channel.PrintQuality);
                channel.GapType = Read(gap, channel.GapType);
                DialogResult = true;
            };
            grid.Children.Add(new Button { Content = "取消", IsCancel = true });
            grid.Children.Add(ok);
            Content = grid;
        }

        static int Read(TextBox tb, int old) => int.TryParse(tb.Text, out int v) ? v : old;

        static TextBox AddRow(Panel p, string title, int value)
        {
            var tb = new TextBox { Text = value.ToString(), MinWidth = 80 };
            p.Children.Add(new TextBlock { Text = title });
            p.Children.Add(tb);
            return tb;
        }
    }
}
