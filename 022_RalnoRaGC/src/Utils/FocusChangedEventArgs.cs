/*
 * Carries the element that lost focus and the one that gained it to handlers of a focus-change
 * event; both are fixed at construction.
 */
using System;
using System.Windows;

namespace RalnoRa.GC.Utils
{
    public class FocusChangedEventArgs : EventArgs
    {
        private IInputElement _newFocus;
        private IInputElement _oldFocus;

        /// <summary>
        /// Takes the old focus first, then the new.
        /// </summary>
        public FocusChangedEventArgs(IInputElement oldFocus, IInputElement newFocus)
        {
            _oldFocus = oldFocus;
            _newFocus = newFocus;
        }

        public IInputElement NewFocus
        {
            get
            {
                return _newFocus;
            }
        }
        public IInputElement OldFocus
        {
            get
            {
                return _oldFocus;            
            }
        }
    }
}
