/*
 * Stand-in for Stylet's ApplicationLoader, written from the program's start: a resource
 * dictionary placed in App.xaml whose Bootstrapper is hooked to the application's Startup.
 */
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://github.com/canton7/Stylet", "Stylet")]
[assembly: XmlnsDefinition("https://github.com/canton7/Stylet", "Stylet.Xaml")]

namespace Stylet.Xaml
{
    public class ApplicationLoader : ResourceDictionary
    {
        private BootstrapperBase bootstrapper;

        public BootstrapperBase Bootstrapper
        {
            get => bootstrapper;
            set
            {
                bootstrapper = value;
                if (value != null && Application.Current != null)
                {
                    value.Setup(Application.Current);
                }
            }
        }
    }
}
