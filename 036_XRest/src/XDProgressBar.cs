/*
 * Shows a borderless modal dialog whose only child is a progress bar running from 0 to a given
 * maximum. Callers advance it through Increment, which raises IncrementEvent; the constructor
 * subscribes HandleIncrement to that event, so each raise sets the bar text and adds to its value.
 * A step that would reach the maximum closes the dialog instead when AutoClose is set.
 */
using Gtk;

namespace XRest
{
    public class XDProgressBar : Dialog
    {
        public delegate void IncrementHandler(int Value, string barText);
        public event IncrementHandler IncrementEvent;
        public bool AutoClose = true;
        Gtk.ProgressBar progressBar = new ProgressBar();

        public XDProgressBar(int maxValue, Window parent = null)
        {
            // The dialog's default box is taken out so the progress bar added below becomes its
            // only child.
            Remove(this.VBox);
            Decorated = false;
            Modal = true;
            BorderWidth = 0;

            SetSizeRequest(400, 50);
            VBox.SetSizeRequest(400, 50);

            if (parent != null)
            {
                TransientFor = parent;
            }

            WindowPosition = WindowPosition.CenterAlways;

            Add(progressBar);
            this.ShowAll();

            progressBar.Adjustment.Value = 0;
            progressBar.Adjustment.Upper = maxValue;
            progressBar.Adjustment.Lower = 0;

            IncrementEvent += new IncrementHandler(HandleIncrement);
        }

        protected void HandleIncrement(int value, string barText)
        {
            if (progressBar != null && progressBar.Adjustment != null)
            {
                progressBar.Text = barText;
                progressBar.Adjustment.Value += value;
            }
        }
        public void Increment(int value, string text)
        {
            // The step is applied only while the sum stays strictly below Upper: with Upper 10 and
            // Value 8, a step of 1 moves to 9, but a step of 2 would reach 10, so the dialog is
            // destroyed if AutoClose is true and the step is dropped otherwise.
            if (this.progressBar != null && progressBar.Adjustment != null)
                if (progressBar.Adjustment.Value + value < progressBar.Adjustment.Upper)
                {
                    IncrementEvent(value, text);
                }
                else
                {
                    if (AutoClose)
                        this.Destroy();
                }
        }


        public void SetMax(int max)
        {
            progressBar.Adjustment.Upper = max;
        }
        public void SetValue(int value)
        {
            progressBar.Adjustment.Value = value;
        }
    }
}
