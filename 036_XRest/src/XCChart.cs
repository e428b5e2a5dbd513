/*
 * Draws pie, bar and line charts off-screen with one reused ZedGraph control and writes them as a
 * BMP named Chart.bmp in the current working directory. Each Create method sizes the control from
 * Width and Height and fills its GraphPane. It then calls AxisChange, renders with GetImage, and
 * clears the pane's curves and graph objects so the next call starts without old data. Because the
 * control, the pane and the output file are shared, calls must not overlap, and each new chart
 * overwrites the previous file. The bar overload that returns an Image skips the file, and
 * ImageToPixbuf turns an image into a GTK pixbuf.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using RalnoRa.Utils;
using ZedGraph;

namespace XRest
{
    public class XCChart
    {
        /// <summary>
        /// The initial size is 990 by 665 run through ViewUtils scaling. The setters below fall
        /// back to different scaled sizes (955 and 600) when given zero or less.
        /// </summary>
        int _w = ViewUtils.scale(990);
        int _h = ViewUtils.scaleHeight(665);
        /// <summary>
        /// Pie and line charts print this text as the pane title. The Image-returning bar overload
        /// may overwrite it, and the change persists into later charts.
        /// </summary>
        string _title = "Title";

        /// <summary>
        /// Only written by ImageToPixbuf, which keeps the last converted pixbuf here as well as
        /// returning it.
        /// </summary>
        Gdk.Pixbuf pix;
        /// <summary>
        /// One control is created per instance and reused by every Create method. Its pane keeps
        /// settings such as axis types, fills and title visibility from earlier calls; only curves,
        /// graph objects and, for pies, the legend are reset after each chart.
        /// </summary>
        ZedGraphControl zgc;
        /// <summary>
        /// Set at the start of each Create method and nulled at the end; it is only a shortcut to
        /// zgc.GraphPane.
        /// </summary>
        GraphPane myPane;

        public XCChart()
        {
            if (zgc == null)
            {
                zgc = new ZedGraphControl();
            }
        }

        public int Width
        {
            get { return _w; }
            set
            {
                // Zero or negative widths are not rejected; they select a scaled default, so Width
                // = 0 makes Width read back as ViewUtils.scale(955).
                if (value <= 0)
                {
                    _w = ViewUtils.scale(955);
                    return;
                }
                _w = value;
            }
        }

        public int Height
        {
            get { return _h; }
            set
            {
                // Same fallback as Width, with a scaled default of 600 for zero or negative
                // heights.
                if (value <= 0)
                {
                    _h = ViewUtils.scaleHeight(600);
                    return;
                }
                _h = value;
            }
        }
        public string Title
        {
            get { return _title; }
            set
            {
                // Null resets the title to "Title"; an empty string is kept as is.
                if (value == null)
                {
                    _title = "Title";
                    return;
                }
                _title = value;
            }
        }


        /// <summary>
        /// _gradients is a two-row matrix where column i holds the two colors for slice i (row 0
        /// first, row 1 second), so three labels need a Color[2,3]. _angle is the gradient fill
        /// angle and _displacement[i] how far slice i is pulled out from the centre.
        /// </summary>
        public string CreatePieChart(String[] _labels, Double[] _values, Double[] _displacement, System.Drawing.Color[,] _gradients, float _angle)
        {
            zgc.Size = new System.Drawing.Size(_w, _h);
            myPane = zgc.GraphPane;

            // Set the Title
            myPane.Title.Text = _title;

            // Mismatched lengths return null before any slice is added, so this path has nothing
            // to clear, though the size and title have already been applied to the shared pane.
            if (_labels.Length != _values.Length || _labels.Length != _displacement.Length || _labels.Length != _gradients.GetLength(1))
            {
                return null;
            }

            for (int i = 0; i < _labels.Length; i++)
            {
                myPane.AddPieSlice(_values[i], _gradients[0, i], _gradients[1, i], _angle, _displacement[i], _labels[i]);
            }

            // The legend is hidden because every slice shows its own name and value; it is turned
            // back on after rendering.
            myPane.Legend.IsVisible = false;
            var _pies = myPane.CurveList;
            Double total = 0;
            // The curve list holds only the slices just added, because the previous call cleared
            // it. For values 10, 20 and 30 the total is 60.
            for (int i = 0; i < _pies.Count; i++)
            {
                total += ((PieItem)_pies[i]).Value;
                ((PieItem)_pies[i]).LabelType = PieLabelType.Name_Value;
                ((PieItem)_pies[i]).LabelDetail.FontSpec.Size = 14f;
                ((PieItem)_pies[i]).LabelDetail.FontSpec.Border.IsVisible = false;
            }

            // Puts text such as "Total: 60" at the fixed point 0.18, 0.40 in AxisXYScale
            // coordinates, inside a bordered white box.
            TextObj text = new TextObj("Total: " + total.ToString(), 0.18F, 0.40F, CoordType.AxisXYScale);
            text.Location.AlignH = AlignH.Center;
            text.Location.AlignV = AlignV.Bottom;
            text.FontSpec.Border.IsVisible = true;
            text.FontSpec.Size = 14f;
            text.FontSpec.Fill = new Fill(Color.White);
            text.FontSpec.StringAlignment = StringAlignment.Center;
            myPane.GraphObjList.Add(text);

            // AxisChange makes ZedGraph recompute the scales and layout for the new data before
            // GetImage renders it.
            zgc.AxisChange();
            zgc.Invalidate();
            // Built with the same expression ImageToFile uses, and returned even if saving failed.
            string bitmapPath = Path.GetFullPath(@"./") + "Chart.bmp";
            ImageToFile(zgc.GetImage());

            myPane = null;
            _pies = null;
            // Clearing curves and text objects and restoring the legend readies the shared pane
            // for the next chart. Without this, slices and total labels would pile up across
            // calls.
            zgc.GraphPane.CurveList.Clear();
            zgc.GraphPane.GraphObjList.Clear();
            zgc.GraphPane.Legend.IsVisible = true;

            return bitmapPath;
        }

        /// <summary>
        /// Checks lengths, renders through the Image-returning overload with no title, and saves
        /// the result to Chart.bmp. A length mismatch returns null without rendering.
        /// </summary>
        public string CreateBarChart(bool BarLabelCentered, string _xlabel, float _xangle, string _ylabel, float _yangle, String[] _datalabels, Double[] _values,
            System.Drawing.Color[] _bargradient, System.Drawing.Color[] _chartgradient, int fontSize = 12)
        {

            if (_datalabels.Length != _values.Length)
            {
                return null;
            }

            string bitmapPath = Path.GetFullPath(@"./") + "Chart.bmp";
            ImageToFile(CreateBarChart(null, BarLabelCentered, _xlabel, _xangle, _ylabel, _yangle, _datalabels, _values, _bargradient, _chartgradient, fontSize));

            return bitmapPath;
        }
        /// <summary>
        /// Returns the rendered image instead of writing a file. A non-empty title is stored in
        /// Title even though the pane title is hidden for this chart. _bargradient needs at least
        /// one element and _chartgradient at least two.
        /// </summary>
        public Image CreateBarChart(string title, bool BarLabelCentered, string _xlabel, float _xangle, string _ylabel, float _yangle, String[] _datalabels, Double[] _values,
            System.Drawing.Color[] _bargradient, System.Drawing.Color[] _chartgradient, int fontSize = 12)
        {
            if (!string.IsNullOrEmpty(title))
            {
                Title = title;
            }
            zgc.Size = new System.Drawing.Size(_w, _h);
            myPane = zgc.GraphPane;
            // Hide Title
            myPane.Title.IsVisible = false;

            // Same check as the string overload, repeated because this overload is public and can
            // be called directly. On a mismatch nothing is added to the pane.
            if (_datalabels.Length != _values.Length)
            {
                return null;
            }

            // Set the XAxis labels
            myPane.XAxis.Title.Text = _xlabel;
            myPane.XAxis.Scale.FontSpec.Angle = _xangle;
            myPane.YAxis.Title.Text = _ylabel;
            myPane.YAxis.Scale.FontSpec.Angle = _yangle;

            PointPairList barData = new PointPairList();
            double x, y, z;


            // Bars sit at x = 1..n so each lines up with its label on the Text axis, and z = i
            // drives the gradient-by-Z fill. For four values the points run from (1, v0, 0) to (4,
            // v3, 3).
            Double count = _values.Length;
            for (int i = 0; i < count; i++)
            {
                x = (double)(i + 1);
                y = _values[i];
                z = i;
                barData.Add(x, y, z);
            }

            // Generate a bar with Label using the specified data
            BarItem myBar = myPane.AddBar("BarLabel", barData, _bargradient[0]);

            Color[] rainbowColors = new Color[]
            {
                Color.CornflowerBlue, Color.Green, Color.Yellow,
                Color.Red, Color.Purple, Color.Aqua, Color.Brown
            };
            // With GradientByZ each bar takes its color from its z value, mapped over 0..count
            // onto the seven rainbow colors. Bars therefore shift from blue toward brown from left
            // to right, whatever their values.
            myBar.Bar.Fill = new Fill(rainbowColors);
            myBar.Bar.Fill.Type = FillType.GradientByZ;
            myBar.Bar.Fill.RangeMin = 0;
            myBar.Bar.Fill.RangeMax = count;

            myBar.Label.IsVisible = false;


            // Adds a text object per bar showing its value in "0.00" format, so 3.456 shows as
            // "3.46". BarLabelCentered chooses between placing labels inside the bars and above
            // them.
            BarItem.CreateBarLabels(myPane, BarLabelCentered, "0.00" );

            // Draw the X tics between the labels instead of at the labels
            myPane.XAxis.MajorGrid.IsVisible = true;
            myPane.YAxis.MajorGrid.IsVisible = true;
            myPane.XAxis.MajorTic.IsBetweenLabels = true;

            // Set the XAxis labels
            myPane.XAxis.Scale.TextLabels = _datalabels;
            myPane.XAxis.Scale.FontSpec.Size = fontSize;

            // Steps of 1 give one tic and one label per bar, so none of the _datalabels are
            // skipped.
            myPane.XAxis.Scale.MinorStep = 1;
           myPane.XAxis.Scale.MajorStep = 1;
            // Set the XAxis to Text type
           myPane.XAxis.Type = AxisType.Text;

            // Fill the axis background with a gradient
            myPane.Chart.Fill = new Fill(_chartgradient[0], _chartgradient[1], 90F);

            // Fill the pane background with a color gradient
            myPane.Fill = new Fill(System.Drawing.Color.White);

            // Recomputes the scales for the new bars before GetImage draws the chart at the
            // current size.
            zgc.AxisChange();
            zgc.Invalidate();
            Image graphImage = zgc.GetImage();

            // Curves and bar-label text objects are cleared so the next chart starts empty; axis
            // and fill settings stay on the pane.
            myPane = null;
            myBar = null;
            zgc.GraphPane.CurveList.Clear();
            zgc.GraphPane.GraphObjList.Clear();

            return graphImage;
        }
        /// <summary>
        /// Variant that writes Chart.bmp itself, with fixed gray gradients for the chart and pane,
        /// minor grids shown, and value labels always placed above the bars.
        /// </summary>
        public string CreateBarChart(String _xlabel, String _ylabel, String[] _datalabels, Double[] _values,
            System.Drawing.Color[] _bargradient, System.Drawing.Color[] _chartgradient)
        {
            zgc.Size = new System.Drawing.Size(_w, _h);
            myPane = zgc.GraphPane;

            // Hide Title
            myPane.Title.IsVisible = false;

            if (_datalabels.Length != _values.Length)
            {
                return null;
            }

            // Set the XAxis labels
            myPane.XAxis.Title.Text = _xlabel;
            myPane.YAxis.Title.Text = _ylabel;

            PointPairList data = new PointPairList();
            double x, y, z;


            // Same x, y, z layout as the other bar overload: x = i + 1 matches the text axis and z
            // = i feeds the color gradient.
            Double count = _values.Length;
            for (int i = 0; i < count; i++)
            {
                x = (double)(i + 1);
                y = _values[i];
                z = i;
                data.Add(x, y, z);
            }

            // Generate a bar with Label using the specified data
            BarItem myBar = myPane.AddBar("BarLabel", data, _bargradient[0]);

            Color[] rainbowColors = new Color[]
            {
                Color.CornflowerBlue, Color.Green, Color.Yellow,
                Color.Red, Color.Purple, Color.Aqua, Color.Brown
            };
            // Same rainbow gradient by z over 0..count as in the Image overload.
            myBar.Bar.Fill = new Fill(rainbowColors);
            myBar.Bar.Fill.Type = FillType.GradientByZ;
            myBar.Bar.Fill.RangeMin = 0;
            myBar.Bar.Fill.RangeMax = count;

            myBar.Label.IsVisible = false;
            myBar.Bar.Border.IsAntiAlias = true;


            BarItem.CreateBarLabels(myPane, false, "0.00");

            // Draw the X tics between the labels instead of at the labels
            myPane.XAxis.MajorGrid.IsVisible = true;
            myPane.YAxis.MajorGrid.IsVisible = true;
            myPane.XAxis.MinorGrid.IsVisible = true;
            myPane.YAxis.MinorGrid.IsVisible = true;
            myPane.XAxis.MajorTic.IsBetweenLabels = true;

            // Set the XAxis labels
            myPane.XAxis.Scale.TextLabels = _datalabels;
            // Overlap prevention is turned off so every data label is drawn, even when the labels
            // crowd each other.
            myPane.XAxis.Scale.IsPreventLabelOverlap = false;

            // Set the XAxis to Text type
            myPane.XAxis.Scale.MinorStep = 1;
            myPane.XAxis.Scale.MajorStep = 1;
            myPane.XAxis.Type = AxisType.Text;

            // Fill the axis background with a gradient
            myPane.Chart.Fill = new Fill(Color.SlateGray, Color.White, Color.SlateGray);

            // Fill the pane background with a color gradient
            myPane.Fill = new Fill(Color.LightGray, Color.White, Color.LightGray);

            zgc.AxisChange();
            zgc.Invalidate();
            // Same fixed path as ImageToFile, returned whatever the save outcome.
            string bitmapPath = Path.GetFullPath(@"./") + "Chart.bmp";
            ImageToFile(zgc.GetImage());

            myPane = null;
            myBar = null;
            zgc.GraphPane.CurveList.Clear();
            zgc.GraphPane.GraphObjList.Clear();

            return bitmapPath;
        }

        /// <summary>
        /// Draws one curve for each array in _lines against the shared _yValues, and _LineNames
        /// needs at least _lines.Count entries. AddCurve takes x values before y values, so
        /// _yValues supplies the x positions and each _lines array the heights.
        /// </summary>
        public string CreateLineChart(string _xlabel, string _ylabel, Double[] _yValues, List<Double[]> _lines, String[] _LineNames, String[] DataLabelString)
        {
            zgc.Location = new System.Drawing.Point(0, 0);

            zgc.Size = new System.Drawing.Size(_w, _h);


            // Get a reference to the GraphPane instance in the ZedGraphControl

            myPane = zgc.GraphPane;

            // Set the GraphPane title

            myPane.Title.Text = _title;

            // Set titles

            myPane.XAxis.Title.Text = _xlabel;

            myPane.YAxis.Title.Text = _ylabel;

            // Set the XAxis to Text type
            myPane.XAxis.Type = AxisType.Text;

            // Set the XAxis labels

            myPane.XAxis.Scale.TextLabels = DataLabelString;

            // Set the XAxis label text size

            myPane.XAxis.Scale.FontSpec.Size = 8;

            // Rotate the XAxis labels 90 degrees so they will fit in the graph

            myPane.XAxis.Scale.FontSpec.Angle = 90;

            // Fill the axis background with a gradient

            myPane.Chart.Fill = new Fill(Color.LightSkyBlue, Color.White, Color.LightSkyBlue, 90f);

            // Fill the pane background with a gradient

            myPane.Fill = new Fill(Color.LightBlue, Color.White, Color.LightBlue, 90f);

            myPane.XAxis.Scale.MajorStep = 1;

            myPane.XAxis.Scale.MinorStep = 0;

            // Max is fixed at 49, so the x range ends there whatever the number of labels.
            myPane.XAxis.Scale.Max = 50-1;
            int count = _lines.Count;

            // The colorindex counter persists across loop iterations so each line gets the next
            // color. With 32 colors it wraps: the third line is Lime and the 33rd is Red again.
            int colorindex = 0;

            Color myColor = Color.Red;

            for (int i = 0; i < count; i++)

            {

                string lineName = _LineNames[i];

                Double[] _xValues = _lines[i];

                // Each case picks a color and advances the index; case 31 sets it back to 0 to
                // restart the cycle.
                switch (colorindex)
                {

                    case 0:

                        myColor = Color.Red;

                        colorindex = 1;

                        break;

                    case 1:

                        myColor = Color.Blue;

                        colorindex = 2;

                        break;

                    case 2:

                        myColor = Color.Lime;

                        colorindex = 3;

                        break;

                    case 3:

                        myColor = Color.Green;

                        colorindex = 4;

                        break;

                    case 4:

                        myColor = Color.Yellow;

                        colorindex = 5;

                        break;

                    case 5:

                        myColor = Color.Orange;

                        colorindex = 6;

                        break;

                    case 6:

                        myColor = Color.Violet;

                        colorindex = 7;

                        break;

                    case 7:

                        myColor = Color.Black;

                        colorindex = 8;

                        break;

                    case 8:

                        myColor = Color.Brown;

                        colorindex = 9;

                        break;

                    case 9:

                        myColor = Color.Cyan;

                        colorindex = 10;

                        break;

                    case 10:

                        myColor = Color.Magenta;

                        colorindex = 11;

                        break;

                    case 11:

                        myColor = Color.Pink;

                        colorindex = 12;

                        break;

                    case 12:

                        myColor = Color.Gold;

                        colorindex = 13;

                        break;

                    case 13:

                        myColor = Color.Gray;

                        colorindex = 14;

                        break;

                    case 14:

                        myColor = Color.Lavender;

                        colorindex = 15;

                        break;

                    case 15:

                        myColor = Color.LemonChiffon;

                        colorindex = 16;

                        break;

                    case 16:

                        myColor = Color.LimeGreen;

                        colorindex = 17;

                        break;

                    case 17:

                        myColor = Color.Maroon;

                        colorindex = 18;

                        break;

                    case 18:

                        myColor = Color.Moccasin;

                        colorindex = 19;

                        break;

                    case 19:

                        myColor = Color.OrangeRed;

                        colorindex = 20;

                        break;

                    case 20:

                        myColor = Color.Peru;

                        colorindex = 21;

                        break;

                    case 21:

                        myColor = Color.PowderBlue;

                        colorindex = 22;

                        break;

                    case 22:

                        myColor = Color.Purple;

                        colorindex = 23;

                        break;

                    case 23:

                        myColor = Color.Salmon;

                        colorindex = 24;

                        break;

                    case 24:

                        myColor = Color.Sienna;

                        colorindex = 25;

                        break;

                    case 25:

                        myColor = Color.Silver;

                        colorindex = 26;

                        break;

                    case 26:

                        myColor = Color.Turquoise;

                        colorindex = 27;

                        break;

                    case 27:

                        myColor = Color.YellowGreen;

                        colorindex = 28;

                        break;

                    case 28:

                        myColor = Color.Thistle;

                        colorindex = 29;

                        break;

                    case 29:

                        myColor = Color.SteelBlue;

                        colorindex = 30;

                        break;

                    case 30:

                        myColor = Color.Tan;

                        colorindex = 31;

                        break;

                    case 31:

                        myColor = Color.SlateGray;

                        colorindex = 0;

                        break;

                }


                // Every curve uses circle symbols; only its color and name tell the lines apart.
                myPane.AddCurve(lineName, _yValues, _xValues, myColor, SymbolType.Circle);

            }

            // Scales are recalculated once after all curves are added, so the axis range covers
            // every line.
            zgc.AxisChange();

            zgc.Invalidate();
            string bitmapPath = Path.GetFullPath(@"./") + "Chart.bmp";
            ImageToFile(zgc.GetImage());

            myPane = null;
            // Clearing the curves keeps lines from this chart out of the next one drawn on the
            // shared pane.
            zgc.GraphPane.CurveList.Clear();
            zgc.GraphPane.GraphObjList.Clear();

            return bitmapPath;


        }

        /// <summary>
        /// Draws one smoothed line from paired arrays. count comes from _xValues, so _yValues must
        /// be at least as long.
        /// </summary>
        public string CreateLineChart(String _xlable, String _ylable, Double[] _yValues, Double[] _xValues, String _LineName, System.Drawing.Color LineColor, String[] DataLabelString)
        {
            zgc.Location = new System.Drawing.Point(0, 0);

            zgc.Size = new System.Drawing.Size(_w, _h);
            // Get a reference to the GraphPane instance in the ZedGraphControl

            myPane = zgc.GraphPane;

            // Set the GraphPane title

            myPane.Title.Text = _title;

            // Set titles

            myPane.XAxis.Title.Text = _xlable;

            myPane.YAxis.Title.Text = _ylable;



            PointPairList list = new PointPairList();

            int count = _xValues.Length;

            // Pairs element j of each array into one point, in input order.
            for (int j = 0; j < count; j++)
            {

                list.Add(_xValues[j], _yValues[j]);


            }

            // Generate a curve with circle symbols
            LineItem myCurve = myPane.AddCurve(_LineName,
               list, LineColor, SymbolType.Circle);
            // A tension of 0.5 gives moderate smoothing between points, with anti-aliasing on the
            // line.
            myCurve.Line.IsSmooth = true;
            myCurve.Line.SmoothTension = 0.5f;
            myCurve.Line.IsAntiAlias = true;

            // Show the x axis grid
            myPane.XAxis.MajorGrid.IsVisible = true;

            // Show the y axis grid
            myPane.YAxis.MajorGrid.IsVisible = true;

            // Fill the axis background with a color gradient / axis
            myPane.Chart.Fill = new Fill(Color.White, Color.CornflowerBlue, 90F);

            // Fill the pane background with a color gradient
            myPane.Fill = new Fill(Color.White);

            // X axis labels
            // Set the XAxis to Text type

            myPane.XAxis.Type = AxisType.Text;
            // Set the XAxis labels
            myPane.XAxis.Scale.TextLabels = DataLabelString;

            // Tell ZedGraph to refigure the axes
            // since the data have changed
            zgc.AxisChange();

            zgc.Invalidate();

            // The returned path is the same file ImageToFile writes, so an earlier chart's file is
            // replaced.
            string bitmapPath = Path.GetFullPath(@"./") + "Chart.bmp";
            ImageToFile(zgc.GetImage());

            myPane = null;
            zgc.GraphPane.CurveList.Clear();
            zgc.GraphPane.GraphObjList.Clear();

            return bitmapPath;

        }

        /// <summary>
        /// Converts a System.Drawing image into a GTK pixbuf by encoding it as BMP in memory. On
        /// success the input image is disposed, so the caller must not use it afterward.
        /// </summary>
        public Gdk.Pixbuf ImageToPixbuf(Image image)
        {


            try
            {


                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    image.Save(memoryStream, ImageFormat.Bmp);
                    // Rewinds the stream so the Pixbuf reads the BMP from the start; without this
                    // it would read from the end of the written data.
                    memoryStream.Position = 0;
                    pix = new Gdk.Pixbuf(memoryStream);
                    memoryStream.Close();
                    memoryStream.Dispose();
                    image.Dispose();
                    return pix;
                }
            }
            catch (Exception e)
            {
                // Any failure is printed to the console and null is returned.
                Console.WriteLine(e);
                return null;
            }
        }

        /// <summary>
        /// Saves the image as BMP to Chart.bmp in the current working directory and returns that
        /// path. On failure it logs the exception and returns the exception message instead. The
        /// image is not disposed here.
        /// </summary>
        public string ImageToFile(Image image)
        {

            try
            {
                string bitmapPath = Path.GetFullPath(@"./") + "Chart.bmp";
                // Any earlier chart file is deleted before saving, so each call leaves only the
                // latest chart.
                if (File.Exists(bitmapPath))
                {
                    File.Delete(bitmapPath);
                }
                image.Save(bitmapPath, ImageFormat.Bmp);
                return bitmapPath;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return ex.Message;
            }


        }

    }

}
