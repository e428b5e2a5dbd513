/*
 * Turns a bound integer into a 32 by 32 Canvas holding five vertical bars of rising height. The
 * first N bars are filled with the second brush and the rest with the first brush. Each call
 * builds new Path and Canvas objects. The two brushes are created once per converter instance and
 * shared by every returned Canvas. Binding is one way only, since ConvertBack gives back null.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RalnoRa.GC.Views
{
    public class BarsXof5Converter : IValueConverter
    {
        /// <summary>
        /// Fills bars past the count; color2 fills the bars up to and including the count.
        /// </summary>
        private SolidColorBrush color1 = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF999999"));
        private SolidColorBrush color2 = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFAF0378"));

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int barComp = -1;
            // Null input, or input whose ToString does not parse as an int, yields null instead of
            // a Canvas, so the bound target shows nothing.
            if (value != null && int.TryParse(value.ToString(), out barComp))
            {
                // New Paths are created on every call because a WPF element can have only one
                // parent panel. Bars are 4 wide, start at x 2, 8, 14, 20 and 26, and rise from the
                // baseline y 28 by 8, 12, 16, 20 and 24.
                Path p1 = new Path() { Data = Geometry.Parse("m 2,28 4,0 0,-8 -4,0 z") };
                Path p2 = new Path() { Data = Geometry.Parse("m 8,28 4,0 0,-12 -4,0 z") };
                Path p3 = new Path() { Data = Geometry.Parse("m 14,28 4,0 0,-16 -4,0 z") };
                Path p4 = new Path() { Data = Geometry.Parse("m 20,28 4,0 0,-20 -4,0 z") };
                Path p5 = new Path() { Data = Geometry.Parse("m 26,4 0,24 4,0 0,-24 z") };

                // Values outside 0 to 5, such as 7 or -3, match no branch and leave every Fill
                // unset, so no bars are visible. Example: 3 fills bars one to three with color2
                // and bars four and five with color1.
                if (barComp == 0)
                {
                    p1.Fill = p2.Fill = p3.Fill = p4.Fill = p5.Fill = color1;
                }
                else if (barComp == 1)
                {
                    p1.Fill = color2;
                    p2.Fill = p3.Fill = p4.Fill = p5.Fill = color1;
                }
                else if (barComp == 2)
                {
                    p1.Fill = p2.Fill = color2;
                    p3.Fill = p4.Fill = p5.Fill = color1;
                }
                else if (barComp == 3)
                {
                    p1.Fill = p2.Fill = p3.Fill = color2;
                    p4.Fill = p5.Fill = color1;
                }
                else if (barComp == 4)
                {
                    p1.Fill = p2.Fill = p3.Fill = p4.Fill = color2;
                    p5.Fill = color1;
                }
                else if (barComp == 5)
                {
                    p1.Fill = p2.Fill = p3.Fill = p4.Fill = p5.Fill = color2;
                }


                return new Canvas()
                {
                    Width = 32,
                    Height = 32,
                    Children = { p1, p2, p3, p4, p5 }
                };
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
           return null;
        }
    }
}
