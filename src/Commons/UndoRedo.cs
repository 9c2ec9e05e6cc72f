using System.Collections.Generic;

namespace Messenger.Commons
{
    /// <summary>
    /// Keeps two stacks of mementos. Undo takes the top of the undo stack and keeps the current
    /// state on the redo stack; redo does the reverse.
    /// </summary>
    class Caretaker
    {
        private Stack<InkCanvasMemento> UndoStack = new Stack<InkCanvasMemento>();
        private Stack<InkCanvasMemento> RedoStack = new Stack<InkCanvasMemento>();

        /// <summary>
        /// Returns null, and keeps nothing, when the undo stack is empty. Otherwise it returns the
        /// state to go back to and keeps current for a redo.
        /// </summary>
        public InkCanvasMemento getUndoMemento(InkCanvasMemento current)
        {
            if (UndoStack.Count >= 1)
            {
                InkCanvasMemento lastMemento = UndoStack.Pop();
                RedoStack.Push(current);
                return lastMemento;
            }
            return null;
        }

        public InkCanvasMemento getRedoMemento(InkCanvasMemento current)
        {
            if (RedoStack.Count != 0)
            {
                InkCanvasMemento lastMemento = RedoStack.Pop();
                UndoStack.Push(current);
                return lastMemento;
            }
            return null;
        }

        /// <summary>
        /// A null memento is ignored and leaves both stacks unchanged.
        /// </summary>
        public void InsertMementoForUndoRedo(InkCanvasMemento memento)
        {
            if (memento != null)
            {
                UndoStack.Push(memento);
                // Now inserted new memento then redo memento are no longer make sense and should remove
                RedoStack.Clear();
            }
        }

        public bool IsUndoPossible()
        {
            return UndoStack.Count >= 1 ? true : false;
        }

        public bool IsRedoPossible()
        {
            return RedoStack.Count != 0 ? true : false;
        }

        /// <summary>
        /// Stack.Peek throws InvalidOperationException on an empty stack, so check IsUndoPossible
        /// first.
        /// </summary>
        internal InkCanvasMemento GetLastMemento()
        {
            return UndoStack.Peek();
        }
    }

    /// <summary>
    /// Passes each call through to a private Caretaker.
    /// </summary>
    public class UndoRedo
    {
        private Caretaker _Caretaker = new Caretaker();

        /// <summary>
        /// current: the state being left, which a redo brings back.
        /// </summary>
        public InkCanvasMemento Undo(InkCanvasMemento current)
        {
            return _Caretaker.getUndoMemento(current);
        }

        /// <summary>
        /// current: the state being left, which an undo brings back.
        /// </summary>
        public InkCanvasMemento Redo(InkCanvasMemento current)
        {
            return _Caretaker.getRedoMemento(current);
        }

        public void SetStateForUndoRedo(InkCanvasMemento memento)
        {
            _Caretaker.InsertMementoForUndoRedo(memento);
        }

        public InkCanvasMemento GetLastMemento()
        {
            return _Caretaker.GetLastMemento();
        }

        public bool IsUndoPossible()
        {
            return _Caretaker.IsUndoPossible();
        }

        public bool IsRedoPossible()
        {
            return _Caretaker.IsRedoPossible();
        }
    }
}
