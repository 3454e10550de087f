/*
 * System settings kept in Config.ini [NET]: which cloud server to use and whether the version is
 * checked on its own. OK writes them and reloads the network configuration.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PelriRio.Utils;
using WelviVia.gl;

namespace WelviVia.Config
{
    public class WpfSystemConfig : Window
    {
        private readonly ComboBox m_server = new ComboBox { Margin = new Thickness(0, 4, 0, 8), MinWidth = 320 };
        private readonly CheckBox m_autoChk = new CheckBox { Margin = new Thickness(0, 0, 0, 12) };

        public WpfSystemConfig()
        {
            Title = LangUse.Get("T_SysConfig");
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            foreach (var s in BRAVATIXConfig.HttpServers)
            {
                m_server.Items.Add(LangUse.Get(s.name) + "  " + s.url);
            }
            m_server.SelectedIndex = Array.FindIndex(BRAVATIXConfig.HttpServers, s => s.name.Equals(BRAVATIXConfig.HttpServerName));
            m_autoChk.Content = LangUse.Get("T_AutoCheckVersion");
            m_autoChk.IsChecked = BRAVATIXConfig.NetAutoChk;

            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += OnOk;
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = LangUse.Get("T_HttpServer") });
            panel.Children.Add(m_server);
            panel.Children.Add(m_autoChk);
            panel.Children.Add(ok);
            Content = panel;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            IMJini ini = IMJini.GetInstance();
            if (m_server.SelectedIndex >= 0)
            {
                ini.PutString("NET", "HTTPSERVER", BRAVATIXConfig.HttpServers[m_server.SelectedIndex].name);
            }
            ini.PutBoolean("NET", "AUTOCHECK", m_autoChk.IsChecked == true).Commit();
            BRAVATIXConfig.LoadNetConfig();
            DialogResult = true;
        }
    }
}
