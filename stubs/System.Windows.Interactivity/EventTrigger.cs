// Small stand-in for the Blend SDK's System.Windows.Interactivity (not served by the package registry here), written from the project's calls.
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Runs its Actions whenever the associated object raises the event named by EventName.
    /// Actions is held in a dependency property so that bindings in the actions resolve against the object's tree.
    /// </summary>
    [ContentProperty("Actions")]
    public sealed class EventTrigger : Animatable
    {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            "EventName", typeof(string), typeof(EventTrigger), new PropertyMetadata(null, OnEventNameChanged));

        private static readonly DependencyProperty ActionsProperty = DependencyProperty.Register(
            "ShadowActions", typeof(TriggerActionCollection), typeof(EventTrigger), new PropertyMetadata(null));

        private static readonly MethodInfo OnEventMethod =
            typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.Instance | BindingFlags.NonPublic);

        private DependencyObject _associatedObject;
        private EventInfo _event;
        private Delegate _handler;

        public EventTrigger()
        {
            SetValue(ActionsProperty, new TriggerActionCollection());
        }

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public TriggerActionCollection Actions
        {
            get { return (TriggerActionCollection)GetValue(ActionsProperty); }
        }

        internal void Attach(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
            HookEvent();
        }

        internal void Detach()
        {
            UnhookEvent();
            _associatedObject = null;
        }

        private static void OnEventNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // XAML may set EventName after the trigger is already attached.
            var trigger = (EventTrigger)d;
            if (trigger._associatedObject != null)
            {
                trigger.UnhookEvent();
                trigger.HookEvent();
            }
        }

        private void HookEvent()
        {
            if (string.IsNullOrEmpty(EventName))
            {
                return;
            }
            _event = _associatedObject.GetType().GetEvent(EventName);
            if (_event == null)
            {
                throw new ArgumentException("Event '" + EventName + "' not found on " + _associatedObject.GetType().Name);
            }
            // Every handler type used here is (object, EventArgs-derived), so OnEvent binds to it by contravariance.
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, OnEventMethod);
            _event.AddEventHandler(_associatedObject, _handler);
        }

        private void UnhookEvent()
        {
            if (_event != null)
            {
                _event.RemoveEventHandler(_associatedObject, _handler);
                _event = null;
                _handler = null;
            }
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (TriggerAction action in Actions)
            {
                action.Invoke();
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }

    /// <summary>
    /// An action run by an EventTrigger.
    /// </summary>
    public abstract class TriggerAction : Animatable
    {
        internal abstract void Invoke();
    }

    public sealed class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }
}
