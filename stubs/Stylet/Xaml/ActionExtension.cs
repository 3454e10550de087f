/*
 * Stand-in for Stylet's s:Action markup extension, written from the project's XAML: on an event,
 * {s:Action Name} calls the method Name of the view model that owns the view (View.ActionTarget),
 * else of the element's DataContext, with no arguments or with (sender, eventArgs) when the method
 * takes two.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace Stylet.Xaml
{
    public class ActionExtension : MarkupExtension
    {
        public ActionExtension()
        {
        }

        public ActionExtension(string method)
        {
            Method = method;
        }

        public string Method { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            Type handlerType;
            if (target?.TargetProperty is EventInfo eventInfo)
            {
                handlerType = eventInfo.EventHandlerType;
            }
            else if (target?.TargetProperty is MethodInfo addHandler)
            {
                // Attached event: AddXxxHandler(DependencyObject, handler).
                handlerType = addHandler.GetParameters()[1].ParameterType;
            }
            else
            {
                return this;
            }
            var invoker = new Invoker(target.TargetObject as FrameworkElement, Method);
            return Delegate.CreateDelegate(handlerType, invoker, typeof(Invoker).GetMethod(nameof(Invoker.Invoke)));
        }

        private class Invoker
        {
            private readonly FrameworkElement element;
            private readonly string method;

            public Invoker(FrameworkElement element, string method)
            {
                this.element = element;
                this.method = method;
            }

            public void Invoke(object sender, EventArgs e)
            {
                var source = element ?? sender as FrameworkElement;
                object vm = source == null ? null : View.GetActionTarget(source) ?? source.DataContext;
                if (vm == null)
                {
                    return;
                }
                MethodInfo mi = vm.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance);
                if (mi == null)
                {
                    throw new InvalidOperationException("Unable to find method " + method + " on " + vm.GetType().FullName);
                }
                mi.Invoke(vm, mi.GetParameters().Length == 2 ? new[] { sender, e } : null);
            }
        }
    }
}
