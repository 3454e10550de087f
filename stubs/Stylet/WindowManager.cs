/*
 * Stand-in for Stylet's IWindowManager/WindowManager, written from the project's calls: shows a
 * view model's view as a window or modal dialog. The window title is bound to DisplayName when
 * the view sets none; RequestClose on the view model closes the window.
 */
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Stylet
{
    public interface IWindowManager
    {
        void ShowWindow(object viewModel);

        bool? ShowDialog(object viewModel);
    }

    public class WindowManager : IWindowManager
    {
        public void ShowWindow(object viewModel)
        {
            CreateWindow(viewModel, false).Show();
        }

        public bool? ShowDialog(object viewModel)
        {
            return CreateWindow(viewModel, true).ShowDialog();
        }

        private static Window CreateWindow(object viewModel, bool isDialog)
        {
            UIElement view = ViewLocator.CreateAndBindView(viewModel, false);
            var window = view as Window;
            if (window == null)
            {
                window = new Window { Content = view, DataContext = viewModel, SizeToContent = SizeToContent.WidthAndHeight };
            }
            if (window.ReadLocalValue(Window.TitleProperty) == DependencyProperty.UnsetValue)
            {
                window.SetBinding(Window.TitleProperty, new Binding("DisplayName"));
            }
            if (isDialog && Application.Current != null)
            {
                Window owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
                if (owner != null && owner != window)
                {
                    window.Owner = owner;
                }
            }
            if (viewModel is Screen screen)
            {
                screen.Parent = new WindowConductor(window, isDialog);
                window.Closed += (s, e) => screen.Deactivate();
                screen.Activate();
            }
            return window;
        }

        /// <summary>Parent of a screen shown in a window: RequestClose closes that window.</summary>
        private class WindowConductor : IChildDelegate
        {
            private readonly Window window;
            private readonly bool isDialog;

            public WindowConductor(Window window, bool isDialog)
            {
                this.window = window;
                this.isDialog = isDialog;
            }

            public void CloseItem(object item, bool? dialogResult)
            {
                if (isDialog && dialogResult != null)
                {
                    window.DialogResult = dialogResult;
                }
                else
                {
                    window.Close();
                }
            }
        }
    }
}
