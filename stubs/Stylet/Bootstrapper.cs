/*
 * Stand-in for Stylet's bootstrapper, written from the program's start: when the application
 * raises Startup, the root view model is created and shown through the WindowManager.
 */
using System.Windows;

namespace Stylet
{
    public abstract class BootstrapperBase
    {
        /// <summary>Hooks the application's Startup; called by ApplicationLoader.</summary>
        public void Setup(Application application)
        {
            application.Startup += (s, e) => Launch();
        }

        protected abstract void Launch();
    }

    public class Bootstrapper<TRootViewModel> : BootstrapperBase where TRootViewModel : class, new()
    {
        protected override void Launch()
        {
            new WindowManager().ShowWindow(new TRootViewModel());
        }
    }
}
