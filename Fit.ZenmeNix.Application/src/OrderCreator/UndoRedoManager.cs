namespace Fit.ZenmeNix.Application.OrderCreator {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Manages an undo and redo for a state.
    /// </summary>
    /// <typeparam name="TState">The type of state.</typeparam>
    public class UndoRedoManager<TState> {

        /// <summary>
        /// The states that can be redone.
        /// </summary>
        private readonly Stack<TState> redoableStates = new Stack<TState>();

        /// <summary>
        /// The states that can be undone.
        /// </summary>
        private readonly Stack<TState> undoableStates = new Stack<TState>();

        /// <summary>
        /// Adds an undoable state.
        /// </summary>
        /// <param name="state">The state that can be undone.</param>
        /// <remarks>
        /// After this call is invoked the redo stack is cleared.
        /// </remarks>
        public void Add(TState state) {
            // A new edit makes any undone states unreachable, so the redo history is dropped
            // before pushing.
            this.redoableStates.Clear();
            this.undoableStates.Push(state);
        }

        /// <summary>
        /// Determines whether a state can be redone.
        /// </summary>
        public bool CanRedo() => this.redoableStates.Count > 0;

        /// <summary>
        /// Determines whether a state can be undone.
        /// </summary>
        public bool CanUndo() => this.undoableStates.Count > 0;

        /// <summary>
        /// Redoes the last undone state.
        /// </summary>
        /// <param name="currentState">The current state, which becomes undoable.</param>
        /// <returns>The redone state.</returns>
        public TState Redo(TState currentState) {
            if (this.CanRedo()) {
                // The current state is pushed before popping so that a following Undo returns to
                // it.
                this.undoableStates.Push(currentState);
                return this.redoableStates.Pop();
            }
            // Throws when there is nothing to redo; callers check CanRedo first.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Resets the manager.
        /// </summary>
        public void Reset() {
            this.redoableStates.Clear();
            this.undoableStates.Clear();
        }

        /// <summary>
        /// Undoes the last state.
        /// </summary>
        /// <param name="currentState">The current state, which becomes redoable.</param>
        /// <returns>The undone state.</returns>
        public TState Undo(TState currentState) {
            if (this.CanUndo()) {
                // Example: after Add(A), Undo(B) returns A and leaves B redoable.
                this.redoableStates.Push(currentState);
                return this.undoableStates.Pop();
            }
            // Throws when there is nothing to undo; callers check CanUndo first.
            throw new InvalidOperationException();
        }
    }
}
