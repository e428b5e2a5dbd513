/*
 * Shows a dialog for a control named by its full type name: the type is resolved, instantiated and
 * then shown as a stand-alone control, a window or an element wrapped in a generic dialog view.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Factories
{
    public class GenericDialogFactory : DialogFactory
    {
        /// <summary>
        /// Always throws, leaving the type-name overload as the only working entry point.
        /// </summary>
        public override bool? ShowDialog(object info, out object result)
        { throw new Exception("\"bool? ShowDialog(object info, out object result)\" unusable method for \"GenericDialogFactory\""); }

        public override bool? ShowDialog(string fullClassName, object info, out object result, string title = null)
        {
            result = null;
            // Without an assembly-qualified name, Type.GetType finds only types in the calling
            // assembly or the core library.
            Type controlType = Type.GetType(fullClassName);

            if (controlType == null)
                throw new Exception("Fail to find control type");

            object control = null;
            try
            {
                // Needs a public parameterless constructor; any failure becomes a generic
                // exception and the original one is dropped.
                control = Activator.CreateInstance(controlType);
            }
            catch
            {
                throw new Exception("Fail to create control instance from type");
            }

            if (control == null)
                throw new Exception("Fail to create control from type");
            // The stand-alone check comes first, so a window that also implements it shows its own
            // dialog; result stays null on every other path.
            if (control is IStandAloneControl)
                return ((IStandAloneControl)control).ShowDialog(info, out result);
            else if (control is Window)
                return ((Window)control).ShowDialog();
            else if (control is FrameworkElement)
                return new GenericDialogView((FrameworkElement)control, title,
                    null, null, null, true, false)
                {
                    OK_Button = { Visibility = Visibility.Hidden },
                    Cancel_Button = { Content = Language.Translate(25) }
                }.Show();
            else
                throw new Exception("control not suitable to show");
        }
    }
}
