// Stand-in for System.Windows.Interactivity's Behavior, Behavior<T>, BehaviorCollection and Interaction, written from
// what QuareFen.Wpf.Controls calls: Behavior<T> with AssociatedObject, OnAttached and OnDetaching (behaviours with
// dependency properties and Dispatcher), and Interaction.GetBehaviors(...).Add as well as <i:Interaction.Behaviors> in XAML.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Behaviour attached to one element. A Freezable, so that bindings on it reach the element's data context
    /// through the collection holding it.
    /// </summary>
    public abstract class Behavior : Animatable
    {
        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>Behaviour for elements of type <typeparamref name="T"/>.</summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>The behaviours of one element: attaches each one when added and detaches it when removed.</summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly DependencyObject owner;
        private List<Behavior> attached = new List<Behavior>();

        internal BehaviorCollection(DependencyObject owner)
        {
            this.owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        // Compares with the behaviours attached so far, which covers Clear (a Reset without OldItems) too.
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var behavior in attached.Except(this).ToList()) behavior.Detach();
            foreach (var behavior in this.Except(attached).ToList()) behavior.Attach(owner);
            attached = this.ToList();
        }
    }

    /// <summary>Holds the behaviours of elements.</summary>
    public static class Interaction
    {
        // Private and registered under another name, so that XAML goes through GetBehaviors (which creates the
        // collection) instead of reading the still empty property.
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        /// <summary>The element's behaviours, created on first use.</summary>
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
