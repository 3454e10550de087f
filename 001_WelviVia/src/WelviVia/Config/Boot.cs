/*
 * Start of the Stylet application: App.xaml creates the Bootstrapper, which restores the language
 * kept from the last run and shows the splash screen (StartUpViewModel) as the root. Boot gives
 * the screens the window manager (Manager), the container (IOC) and the language switch.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using Stylet;
using PelriRio.Utils;
using WelviVia.gl;
using WelviVia.Page.Init;

namespace WelviVia.Config
{
    public class Bootstrapper : Bootstrapper<StartUpViewModel>
    {
        protected override void Launch()
        {
            // The language chosen in an earlier run (SYS/LANG), else the system's.
            var lang = IMJini.GetInstance().GetString("SYS", "LANG", Thread.CurrentThread.CurrentUICulture.Name);
            Boot.ChangeCulture(lang, false);
            base.Launch();
        }
    }

    public static class Boot
    {
        public static IWindowManager Manager { get; } = new WindowManager();

        /// <summary>
        /// Gives a new instance of a view model each time.
        /// </summary>
        public static class IOC
        {
            public static T Get<T>() where T : new()
            {
                return new T();
            }
        }

        /// <summary>
        /// Sets the thread culture, puts the string dictionary of that language last among the
        /// application's merged dictionaries (so its keys win) and sets the zone of the language.
        /// With bSave the choice is kept in SYS/LANG for the next start.
        /// </summary>
        public static void ChangeCulture(string lang, bool bSave = true)
        {
            CultureInfo cInfo = new CultureInfo(lang);
            Thread.CurrentThread.CurrentCulture = cInfo;
            Thread.CurrentThread.CurrentUICulture = cInfo;
            if (bSave)
            {
                IMJini.GetInstance().PutString("SYS", "LANG", lang).Commit();
            }
            BRAVATIXConfig.SetLangZone(lang);
            SetCurLanguage();
            // The open tabs take the texts of the new language (what message 2050 does).
            Global.G_mainView?.RefreshAllSubFormsLanguage();
        }

        private static void SetCurLanguage()
        {
            if (Application.Current == null)
                return;
            var cultureName = Thread.CurrentThread.CurrentUICulture.Name;
            List<ResourceDictionary> dicResources = Application.Current.Resources.MergedDictionaries
                .Where(d => d.Source != null).ToList();

            var requestedCulture = $"Style/StringResource.{cultureName}.xaml";
            var s = dicResources.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            if (s == null)
            {
                requestedCulture = "Style/StringResource.xaml";
                s = dicResources.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            }
            if (s != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(s);
                Application.Current.Resources.MergedDictionaries.Add(s);
            }
        }
    }
}
