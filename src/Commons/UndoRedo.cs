using System.Collections.Generic;

namespace Messenger.Commons
{
    /// <summary>
    /// Keeps two stacks of mementos. Undo moves the top memento to the redo stack, and redo moves
    /// it back.
    /// </summary>
    class Caretaker
    {
        private Stack<InkCanvasMemento> UndoStack = new Stack<InkCanvasMemento>();
        private Stack<InkCanvasMemento> RedoStack = new Stack<InkCanvasMemento>();

        /// <summary>
        /// Returns null when the undo stack is empty. Otherwise it returns the memento it just
        /// moved onto the redo stack.
        /// </summary>
        public InkCanvasMemento getUndoMemento()
        {
            if (UndoStack.Count >= 1)
            {
                InkCanvasMemento lastMemento = UndoStack.Pop();
                RedoStack.Push(lastMemento);
                return lastMemento;
            }
            return null;
        }

        public InkCanvasMemento getRedoMemento()
        {
            if (RedoStack.Count != 0)
            {
                InkCanvasMemento lastMemento = RedoStack.Pop();
                UndoStack.Push(lastMemento);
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

        public InkCanvasMemento Undo()
        {
            InkCanvasMemento lastMemnto = _Caretaker.getUndoMemento();
            return lastMemnto;
        }

        public InkCanvasMemento Redo()
        {
            InkCanvasMemento lastMemnto = _Caretaker.getRedoMemento();
            return lastMemnto;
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
