/*
 * Snapshots an InkCanvas for undo and redo. Create copies the canvas's TextBox children by writing
 * each to XAML text and loading it back, then reattaches the routed event handlers that XAML does
 * not carry, and it clones every stroke. The copied handlers come from the original's non-public
 * handler store, read through reflection. The memento holds the two lists, and UndoRedo keeps
 * mementos on its stacks.
 */
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Xml;
using System.IO;

namespace Messenger.Commons
{
    public class InkCanvasMemento
    {
        private List<UIElement> _ContainerState = null;

        public List<UIElement> ContainerState
        {
            get { return _ContainerState; }
        }

        private List<Stroke> _ContainerInkState;
        public List<Stroke> ContainerInkState
        {
            get { return _ContainerInkState; }
        }

        public InkCanvasMemento(List<UIElement> containerState, List<Stroke> containerInkState)
        {
            _ContainerState = containerState;
            _ContainerInkState = containerInkState;
        }

        /// <summary>
        /// Only TextBox children go into the snapshot, each with its border set to zero. Any other
        /// child is left out, and so is a child whose XAML round trip does not give back a
        /// UIElement, since null fails the TextBox check. Each stroke is cloned so that later edits
        /// on the canvas leave the snapshot unchanged.
        /// </summary>
        public static InkCanvasMemento Create(InkCanvas container)
        {
            List<UIElement> _ContainerState = new List<UIElement>();
            foreach (UIElement item in container.Children)
            {
                UIElement cloned = DeepClone<UIElement>(item);
                if (cloned is TextBox)
                {
                    var tb = cloned as TextBox;
                    tb.BorderThickness = new Thickness(0.0f);
                    _ContainerState.Add(tb);
                }
            }

            List<System.Windows.Ink.Stroke> _ContainerInkState = new List<System.Windows.Ink.Stroke>();
            foreach (Stroke ink in container.Strokes)
            {
                Stroke copviedInk = ink.Clone();
                _ContainerInkState.Add(copviedInk);
            }

            return new InkCanvasMemento(_ContainerState, _ContainerInkState);
        }

        /// <summary>
        /// The XAML round trip builds a separate object tree. It returns null when the loaded
        /// object is not a T. Event handlers are not written to XAML, so they are copied
        /// afterwards.
        /// </summary>
        private static T DeepClone<T>(T element) where T : UIElement
        {
            // Serialize and deserialize the UIElement.
            string clonexaml = XamlWriter.Save(element);
            StringReader stringReader = new StringReader(clonexaml);
            XmlTextReader xmlReader = new XmlTextReader(stringReader);
            object deepCopy = XamlReader.Load(xmlReader);

            T ele = deepCopy as T;
            if (ele != null)
            {
                // Copy all the routed event handlers (one-shot copying, no syncing).
                CopyHandlers(element, ele);
                return ele;
            }

            return null;
        }
        /// <summary>
        /// Takes every field of the source's runtime type, including inherited static ones, whose
        /// type is RoutedEvent, meaning the event identifiers. Each handler registered on the
        /// source for that event is added to the clone. The copy is made once, so handlers added to
        /// the original later do not reach the clone.
        /// </summary>
        private static void CopyHandlers(UIElement from, UIElement to)
        {
            var fields = from.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.Public);

            foreach (var field in fields.Where(x => x.FieldType == typeof(RoutedEvent)))
            {
                var handlers = GetRoutedEventHandlers(from, (RoutedEvent)field.GetValue(from));
                if (handlers != null)
                    foreach (var handler in handlers)
                        to.AddHandler((RoutedEvent)field.GetValue(to), handler.Handler);
            }
        }

        /// <summary>
        /// Reads UIElement's non-public EventHandlersStore through reflection. A null store means
        /// the element has no handlers, and the caller then copies nothing for that event.
        /// </summary>
        public static RoutedEventHandlerInfo[] GetRoutedEventHandlers(UIElement element, RoutedEvent routedEvent)
        {
            var prop = typeof(UIElement).GetProperty("EventHandlersStore", BindingFlags.Instance | BindingFlags.NonPublic);
            var store = prop.GetValue(element, null);

            if (store == null) return null;

            var getRoutedEventHandlers = store.GetType().GetMethod("GetRoutedEventHandlers", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            // The store's own GetRoutedEventHandlers gives only the handlers registered for this
            // one routed event.
            return (RoutedEventHandlerInfo[])getRoutedEventHandlers.Invoke(store, new object[] { routedEvent });
        }
    }
}
