/*
 * A WPF window that acts as its own binding source: DataContext is the window itself, and
 * MTextPath raises PropertyChanged only when the new text differs from the old by ordinal
 * comparison, so bound controls refresh only on real changes.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace WelviVia.dialog
{
    /// <summary>
    /// WpfDialogSelectVideo.xaml 的交互逻辑
    /// </summary>
    public partial class WpfDialogSelectVideo : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string MTextPath
        {
            get => mTextPath;
            set
            {
                // Ordinal comparison treats a change of letter case as a change, and assigning
                // null when the value is already null raises nothing.
                if (String.Equals(mTextPath, value, StringComparison.Ordinal))
                {
                    return;
                }

                mTextPath = value;
                OnPropertyChanged(nameof(MTextPath));
            }
        }

        private string mTextPath;
        

        public WpfDialogSelectVideo()
        {
            InitializeComponent();
            DataContext = this;
            // This assignment comes after DataContext is set, so bindings already attached receive
            // the starting value through the change notification.
            MTextPath = "BBBBBB";
           
        }

        protected void OnPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
