/*
 * An abstract wizard launcher that returns its results through an out list and takes optional
 * parameters.
 */
using System.Collections.Generic;

namespace RalnoRa.Framework
{
    public abstract class WizardFactory
    {
        public abstract void ShowManager(out List<object> results, object[] param = null);
    }
}
