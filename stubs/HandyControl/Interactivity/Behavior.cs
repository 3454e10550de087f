/*
 * Stand-in for HandyControl's Interactivity behaviors, written from the project's calls: a
 * Behavior<T> is attached to an element through the Interaction.Behaviors collection in XAML,
 * which calls OnAttached when it is added and OnDetaching when it is removed.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace HandyControl.Interactivity
{
    public abstract class Behavior
    {
        internal abstract void Attach(DependencyObject obj);

        internal abstract void Detach();
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        internal override void Attach(DependencyObject obj)
        {
            AssociatedObject = (T)obj;
            OnAttached();
        }

        internal override void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>The behaviors of one element; adding attaches, removing detaches.</summary>
    public class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(owner);
        }

        protected override void SetItem(int index, Behavior item)
        {
            this[index].Detach();
            base.SetItem(index, item);
            item.Attach(owner);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                item.Detach();
            }
            base.ClearItems();
        }
    }

    public static class Interaction
    {
        // Registered under another name so XAML adds to the collection GetBehaviors returns
        // instead of setting the property.
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
