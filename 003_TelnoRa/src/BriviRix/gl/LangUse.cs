/*
 * Fills bindable lists and single strings from application resources, looked up by key each time a
 * method is called.
 */
using Stylet;
using System;
using System.Windows;

namespace BriviRix.gl
{
    public class LangUse
    {
        public static void SetList(BindableCollection<string> liststr, string key)
        {
            string? r = (string?)Application.Current.TryFindResource(key);
            if (r != null)
            {
                liststr.Clear();
                // A resource such as "a;b;c" gives three items. A missing resource leaves the list
                // unchanged.
                string[] list = r.Split(';');
                foreach (var item in list)
                {
                    liststr.Add(item);
                }
            }
        }

        public static string Get(string key)
        {
            return (string)Application.Current.TryFindResource(key) ?? key;
        }
    }
}
