/*
 * A decorator that measures its child with no space and reports a zero desired size, so it claims
 * no layout room.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.UI.Utils
{
    public class NoSizeDecorator : Decorator
    {
        protected override Size MeasureOverride(Size constraint)
        {
            this.Child.Measure(new Size(0, 0));
            return new Size(0, 0);
        }
    }
}
