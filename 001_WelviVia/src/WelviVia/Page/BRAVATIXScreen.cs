/*
 * Stylet screen base with empty virtual hooks that subclasses override to refresh language,
 * settings or the printer list.
 */
using Stylet;

namespace WelviVia.Page
{
    public class BRAVATIXScreen : Screen
    {
        public virtual void RefreshLanguage()
        {

        }
        public virtual void RefreshSetting()
        {

        }
        public virtual void ReloadPrinterList()
        {
            
        }
    }
}
