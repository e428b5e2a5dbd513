/*
 * An abstract entry point that shows a manager and returns results through an out list.
 */
using System.Collections.Generic;

namespace RalnoRa.Framework
{
    public abstract class WizardFactory
    {
        public abstract void ShowManager(out List<object> results, object[] param = null);       
    }
}
