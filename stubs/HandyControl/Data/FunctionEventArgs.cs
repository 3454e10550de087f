/*
 * Stand-in for HandyControl's FunctionEventArgs, written from the project's calls: the event
 * arguments of NumericUpDown.ValueChanged, carrying the new value.
 */
using System.Windows;

namespace HandyControl.Data
{
    public class FunctionEventArgs<T> : RoutedEventArgs
    {
        public FunctionEventArgs(T info)
        {
            Info = info;
        }

        public T Info { get; }
    }
}
