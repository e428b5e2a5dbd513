/*
 * Event arguments carrying one integer progress value, set once in the constructor and exposed
 * read-only through Current.
 */
using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public class ProgressChangedArgs: EventArgs
    {
        private int _current;
        public ProgressChangedArgs(int current)
        {
            _current = current;
        }
        public int Current
        {
            get
            {
                return _current;
            }
        }
    }
}
