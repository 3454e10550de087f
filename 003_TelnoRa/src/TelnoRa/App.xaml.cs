using Stylet;
using System;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using TelnoRa.gl;

namespace TelnoRa
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            bool checkAdministrator = false;

#if DEBUG
            checkAdministrator = true;
#endif

            foreach (var arg in e.Args)
            {
                if (arg.Equals("-R", StringComparison.OrdinalIgnoreCase) || arg.Equals("/R", StringComparison.OrdinalIgnoreCase))
                {
                    Global.gl_runAsRegister = true;
                }
                else if (arg.Equals("-A") || arg.Equals("/A"))
                {
                    checkAdministrator = true;
                }
            }

            if (checkAdministrator)
            {
                CheckAdministrator(e.Args);
            }

            base.OnStartup(e);
        }

        void CheckAdministrator(string[] args)
        {
            if (!new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
            {
                var processInfo = new System.Diagnostics.ProcessStartInfo
                {
                    UseShellExecute = true,
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                    FileName = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName,
                    Arguments = string.Join(" ", args),
                    Verb = "runas"
                };
                try
                {
                    System.Diagnostics.Process.Start(processInfo);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return;
                }
                Environment.Exit(0);
            }
        }
    }
}
