/*
 * Exposes a memory-usage text as a static property that WPF bindings can observe.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using WelviVia.dialog;
using PelriRio.Utils;
using NPOI.SS.Formula.Functions;
using Stylet;
using PelriRio.json;
using WelviVia.Page.P_HomeView;
using System.Windows.Automation;
using WelviVia.pkg.PkgMng;

namespace WelviVia.gl
{
    public class StaticValues
    {
        private static string _memused = "";

        public static string GSMemoryUsed
        {
            get => _memused;
            set
            {
                _memused = value;

                // WPF binds to static properties by listening for an event named
                // StaticPropertyChanged. The sender is null because there is no instance, and the
                // event fires on every set, even when the value is unchanged.
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("GSMemoryUsed"));
            }
        }



        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
    }
}
