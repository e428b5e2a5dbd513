/*
 * A DevExpress TextEdit that takes the Up and Down arrow keys in the tunnelling preview phase,
 * marks them handled so the editor does not act on them, and raises them again as KeyDown and
 * KeyUp from this control so that parent elements still see the arrows. All other keys get the
 * base editor's handling.
 */
using System.Windows.Input;
using RalnoRa;
using DevExpress.Xpf.Editors;

namespace RalnoRa.GC.Utils
{
    public class MyTextEdit : TextEdit
    {
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if(e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
                // Copies the keyboard device, source, timestamp and key, so handlers receive an
                // event equivalent to the original keystroke.
                KeyEventArgs arg = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key) { RoutedEvent = MyTextEdit.KeyDownEvent };
                base.RaiseEvent(arg);
            }
            else
            {
                base.OnPreviewKeyDown(e);
            }
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
                // The key-up is re-raised as KeyUp, so parents receive the release of the arrow
                // key.
                KeyEventArgs arg = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key) { RoutedEvent = MyTextEdit.KeyUpEvent };
                base.RaiseEvent(arg);
            }
            else
            {
                base.OnPreviewKeyUp(e);
            }
        }
    }
}
