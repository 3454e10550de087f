/*
 * Stand-in for Stylet's view location, written from the project's calls: the view of
 * X.Y.FooViewModel is the type X.Y.FooView in the view model's assembly.
 */
using System;
using System.Reflection;
using System.Windows;

namespace Stylet
{
    internal static class ViewLocator
    {
        /// <summary>
        /// Creates the view for the view model, initialises it, sets its DataContext and gives the
        /// view model its view. With reuse, a view the view model already has is returned instead.
        /// </summary>
        public static UIElement CreateAndBindView(object viewModel, bool reuse)
        {
            if (reuse && viewModel is IViewAware aware && aware.View != null)
            {
                return aware.View;
            }
            Type vmType = viewModel.GetType();
            string name = vmType.FullName;
            if (name.EndsWith("ViewModel"))
            {
                name = name.Substring(0, name.Length - "Model".Length);
            }
            Type viewType = vmType.Assembly.GetType(name);
            if (viewType == null)
            {
                throw new InvalidOperationException("Unable to find a view named " + name + " for " + vmType.FullName);
            }
            var view = (UIElement)Activator.CreateInstance(viewType);
            viewType.GetMethod("InitializeComponent", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null)
                ?.Invoke(view, null);
            if (view is FrameworkElement fe)
            {
                fe.DataContext = viewModel;
                Xaml.View.SetActionTarget(fe, viewModel);
            }
            (viewModel as IViewAware)?.AttachView(view);
            return view;
        }
    }
}
