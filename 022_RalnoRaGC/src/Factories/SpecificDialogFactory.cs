/*
 * Wraps one stand-alone control given at construction and shows it as a dialog, forwarding the
 * info and handing back its result.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Factories
{
    public class SpecificDialogFactory : DialogFactory
    {
        private IStandAloneControl _control;

        public SpecificDialogFactory(IStandAloneControl control)
        {
            _control = control;
        }

        public override bool? ShowDialog(object info, out object result)
        {
            return _control.ShowDialog(info, out result);
        }

        /// <summary>
        /// Always throws; this factory shows only its wrapped control and resolves no type name.
        /// </summary>
        public override bool? ShowDialog(string fullClassName, object info, out object result, string title = null)
        { throw new Exception("\"bool? ShowDialog(string fullClassName, object info, out object result)\" unusable method for \"SpecificDialogFactory\""); }
    }
}
