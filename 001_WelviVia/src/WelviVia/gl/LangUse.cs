/*
 * Looks up localized strings in the WPF application's resources and falls back to the key itself.
 * SetList turns a semicolon-separated resource into a bindable list.
 */
using Microsoft.SqlServer.Server;
using Stylet;
using System;
using System.Windows;
using PelriRio.Utils;

namespace WelviVia.gl
{
    public class LangUse
    {
        /// <summary>
        /// Leaves the list untouched when the resource is missing or not a string. Otherwise it
        /// replaces the contents; for example, "A; B;C" gives A, B and C.
        /// </summary>
        public static void SetList(BindableCollection<string> liststr, string key)
        {

            string temp = Application.Current.TryFindResource(key) as string;
            if (liststr != null && temp != null)
            {
                liststr.Clear();

                var arr = temp.Split(';');
                foreach (var m in arr)
                {
                    liststr.Add(m.Trim());
                }

            }


        }

        public static string Get(string key)
        {
             return Application.Current?.TryFindResource(key) as string??key;
        }
    }
}
