/*
 * Starts the WPF application. The constructor routes UI-thread, app-domain and unobserved task
 * exceptions to the log. OnStartup reads command-line switches into Global, may relaunch with
 * admin rights, sets the language lookup and starts logging. UI-thread errors are shown in a
 * notice and marked handled so the app keeps running, except memory errors, which end the process.
 */
using System;
using WelviVia.gl;
using System.Windows;
using System.Windows.Media.Animation;
using PelriRio.Utils;
using WelviVia;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Security.Principal;
using System.Reflection;
using System.IO;
using System.Net.Http;
using System.Windows.Interop;

namespace WelviVia
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : System.Windows.Application
    {
        public  App() {
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        /// <summary>
        /// -H, -D and -S (or /H, /D, /S) match in any case, while -A and /A match only in capitals.
        /// Any other argument naming an existing file becomes the file to open, and the last such
        /// file wins.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            bool admin = false;
            foreach (string arg in e.Args)
            {
                if (arg.Equals("-H", StringComparison.OrdinalIgnoreCase)
                ||arg.Equals("/H", StringComparison.OrdinalIgnoreCase))
                {
                    Global.gl_runHighVersion = true;
                }
                else if (arg.Equals("-D", StringComparison.OrdinalIgnoreCase)
                     || arg.Equals("/D", StringComparison.OrdinalIgnoreCase))
                {
                    Global.gl_runAsDebug = true;
                }
                else if (arg.Equals("-S", StringComparison.OrdinalIgnoreCase)
                       || arg.Equals("/S", StringComparison.OrdinalIgnoreCase))
                {
                    Global.gl_runAsConfig = true;
                }
                else if (arg.Equals("-A") || arg.Equals("/A"))
                {
                    admin = true;
                }
                else if(System.IO.File.Exists(arg))
                {
                    Global.g_initOpenFileName = arg;
                }
            }
            // Compares drive roots such as C:\, so a program running from the system drive, or
            // started with -A, asks for admin rights.
            string sysPath = System.Environment.SystemDirectory.Substring(0,3);
            string currPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).Substring(0, 3);

            
            if (string.Equals(sysPath, currPath, StringComparison.OrdinalIgnoreCase)|| admin)
            {
                CheckAdministrator(e.Args);
            }
            // Set before logging starts and before the base startup runs, so later text lookups go
            // through LangUse.Get.
            Clang.g_GetStrByLang = LangUse.Get;


            Clog.Init();
            base.OnStartup(e);

        }
        #region About Unhandle Exception
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string unhandleExpmsg = e.Exception.Message;

            Clog.E(e.Exception,"{0}", unhandleExpmsg);

            // A message that mentions memory, in Chinese or in lowercase English, ends the process
            // right after logging.
            if(e.Exception.Message.IndexOf("内存")>=0 ||
                e.Exception.Message.IndexOf("memory") >= 0)
            {
                Clog.V("Error Memory");
                Environment.Exit(0);
            }
            HandyControl.Controls.Growl.InfoGlobal(unhandleExpmsg);
            // Marking the exception handled stops WPF from shutting the app down after the notice.
            e.Handled = true;
        }

        /// <summary>
        /// Objects that are not Exceptions are skipped; logging here does not stop the runtime from
        /// ending the process.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {

                DoSomething(ex);

            }

        }
        /// <summary>
        /// Logs task exceptions that were never awaited or read; the event is raised when such a
        /// task is collected.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            DoSomething(e.Exception);
        }

        private void DoSomething(Exception e)
        {
            string errormsg = e.Message;
            Clog.E(e, "Unhandle Exp:{0}", errormsg);
        }
        #endregion

        /// <summary>
        /// Returns at once when already an administrator. Otherwise it starts this executable again
        /// with the runas verb and the same arguments, then exits. If elevation is refused or
        /// fails, the error is printed and this copy keeps running unelevated.
        /// </summary>
        private void CheckAdministrator(string[] args) {
            var isAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            if (isAdmin) return;
            var startInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                WorkingDirectory = BRAVATIXApplication.GetInstance().GetHome(),
                FileName = Process.GetCurrentProcess().MainModule.FileName,
                Arguments = string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")),
                Verb = "runas"
            };

            try
            {
                Process.Start(startInfo);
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
