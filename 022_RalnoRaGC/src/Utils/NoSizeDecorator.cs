/*
 * A decorator that measures its child against zero space and reports zero desired size itself,
 * taking no layout room.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.GC.Utils
{
    // a decorator without size
    public class NoSizeDecorator : Decorator
    {
        protected override Size MeasureOverride(Size constraint)
        {
            Child.Measure(new Size(0, 0));
            return new Size(0, 0);
        }
    }
}
