/*
 * Shows a modal dialog that renders a set of request items and reports whether the user accepted
 * them. The constructor builds one DataRequestItemPanel and reuses it, so each Request call
 * re-renders that panel from the given dictionary and places it in ComponentRenderControl. The
 * dialog closes with true only after the panel's RequestItemValidation passes. Cancel closes it
 * with false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    public partial class DataRequestView
    {
        private DataRequestItemPanel dataRequestItem;
        public DataRequestView()
        {
            DXToolWindowStyle toolWindowStyle = new DXToolWindowStyle();
            toolWindowStyle.SetOwner(true);
            new DXToolWindow(this, toolWindowStyle);

            // Caps the window at the work area's height so a long list of items cannot push the
            // window past the visible screen.
            MaxHeight = SystemParameters.WorkArea.Height;
            InitializeComponent();
            DataContext = this;

            dataRequestItem = new DataRequestItemPanel();
        }

        public bool Request(string title, ref Dictionary<string, BaseRequestItem> data)
        {
            // A blank or whitespace-only title falls back to the translated text 43999.
            Title = string.IsNullOrWhiteSpace(title) ? RalnoRa.Utils.Localization.Language.Translate(43999) : title;
            dataRequestItem.RenderRequestItem(data);
            ComponentRenderControl.Content = dataRequestItem;
            bool returnValue = false;

            if (Dispatcher.CheckAccess())
            {
                // Dispatcher.Invoke runs the delegate synchronously, so returnValue is already set
                // when control reaches the return below.
                Dispatcher.Invoke(new MethodInvoker(() =>
                {
                    // GetValueOrDefault turns a null DialogResult, such as a close without either
                    // button, into false.
                    returnValue = ShowDialog().GetValueOrDefault();
                }));
            }

            else
            {
                returnValue = ShowDialog().GetValueOrDefault();
            }

            return returnValue;
        }

        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnButtonAcceptClick(object sender, RoutedEventArgs e)
        {
            // If validation fails, DialogResult stays unset and the dialog remains open for
            // correction.
            if (dataRequestItem.RequestItemValidation())
            {
                DialogResult = true;
                Close();
            }
        }
    }
}
