using System;
using System.Windows;
using Stylet;

namespace BriviRix.gl;
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;

public class LangUse
{
    public static void SetList(BindableCollection<string> liststr, string key)
    {
        string text = (string)Application.Current.TryFindResource(key);
        if (text != null)
        {
            liststr.Clear();
            string[] array = text.Split(';');
            foreach (string item in array)
            {
                liststr.Add(item);
            }
        }
    }
    public static string Get(string key)
    {
        return (string)Application.Current.TryFindResource(key) ?? key;
    }
}//class LangUse
internal class Global
{
    public static bool gl_newversionDnld { get; internal set; } = false;
    public static string gl_localMsiPath { get; internal set; } = null;

    internal static bool gl_runAsRegister = true;
}//class Global
