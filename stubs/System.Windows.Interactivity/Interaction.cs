// Small stand-in for the Blend SDK's System.Windows.Interactivity (not served by the package registry here), written from the project's calls.
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Holds the attached Behaviors and Triggers collections; XAML reads them with GetBehaviors/GetTriggers and adds to them.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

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

        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }

    /// <summary>
    /// A behaviour added to the collection is attached to its owner; one removed is detached.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly DependencyObject _owner;
        private readonly List<Behavior> _attached = new List<Behavior>();

        internal BehaviorCollection(DependencyObject owner)
        {
            _owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Compared against the attached list, so Reset (Clear) and Replace are handled too.
            foreach (Behavior behavior in _attached.ToArray())
            {
                if (!Contains(behavior))
                {
                    _attached.Remove(behavior);
                    behavior.Detach();
                }
            }
            foreach (Behavior behavior in this)
            {
                if (_owner != null && !_attached.Contains(behavior))
                {
                    _attached.Add(behavior);
                    behavior.Attach(_owner);
                }
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection(null);
        }
    }

    /// <summary>
    /// A trigger added to the collection is attached to its owner; one removed is detached.
    /// </summary>
    public sealed class TriggerCollection : FreezableCollection<EventTrigger>
    {
        private readonly DependencyObject _owner;
        private readonly List<EventTrigger> _attached = new List<EventTrigger>();

        internal TriggerCollection(DependencyObject owner)
        {
            _owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (EventTrigger trigger in _attached.ToArray())
            {
                if (!Contains(trigger))
                {
                    _attached.Remove(trigger);
                    trigger.Detach();
                }
            }
            foreach (EventTrigger trigger in this)
            {
                if (_owner != null && !_attached.Contains(trigger))
                {
                    _attached.Add(trigger);
                    trigger.Attach(_owner);
                }
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection(null);
        }
    }
}
