// Stand-in for GemBox.Spreadsheet (commercial, not served): cell styles (borders, bold, fill, number format), made
// into NPOI styles when the workbook is saved.
using System;
using System.Collections.Generic;
using System.Drawing;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace GemBox.Spreadsheet
{
    [Flags]
    public enum MultipleBorders
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Left = 4,
        Right = 8,
        Outside = Top | Bottom | Left | Right
    }

    public enum LineStyle
    {
        None,
        Thin,
        Medium,
        Thick
    }

    public enum ColorName
    {
        Black,
        White
    }

    public enum FillPatternStyle
    {
        None,
        Solid
    }

    public struct SpreadsheetColor
    {
        internal Color Color { get; private set; }

        public static SpreadsheetColor FromArgb(int red, int green, int blue)
        {
            return new SpreadsheetColor { Color = Color.FromArgb(red, green, blue) };
        }

        public static SpreadsheetColor FromName(ColorName name)
        {
            return new SpreadsheetColor { Color = Color.FromName(name.ToString()) };
        }

        public static implicit operator SpreadsheetColor(Color color)
        {
            return new SpreadsheetColor { Color = color };
        }
    }

    public class ExcelFont
    {
        public const int NormalWeight = 400;
        public const int BoldWeight = 700;

        public int Weight { get; set; }
    }

    public class CellBorders
    {
        internal MultipleBorders Borders { get; private set; }

        internal LineStyle LineStyle { get; private set; }

        public void SetBorders(MultipleBorders borders, SpreadsheetColor color, LineStyle lineStyle)
        {
            Borders |= borders;
            LineStyle = lineStyle;
        }
    }

    public class FillPattern
    {
        internal FillPatternStyle PatternStyle { get; private set; }

        internal Color Color { get; private set; }

        public void SetPattern(FillPatternStyle patternStyle, SpreadsheetColor patternBackgroundColor, SpreadsheetColor patternForegroundColor)
        {
            PatternStyle = patternStyle;
            Color = patternForegroundColor.Color;
        }
    }

    public class CellStyle
    {
        public CellBorders Borders { get; private set; } = new CellBorders();

        public ExcelFont Font { get; private set; } = new ExcelFont();

        public FillPattern FillPattern { get; private set; } = new FillPattern();

        public string NumberFormat { get; set; }

        internal bool IsEmpty => Borders.Borders == MultipleBorders.None && Font.Weight == 0 && FillPattern.PatternStyle == FillPatternStyle.None && NumberFormat == null;

        /// <summary>The column's style with what the cell's own style sets on top.</summary>
        internal static CellStyle Merge(CellStyle column, CellStyle cell)
        {
            return new CellStyle
            {
                Borders = cell.Borders.Borders != MultipleBorders.None ? cell.Borders : column.Borders,
                Font = cell.Font.Weight != 0 ? cell.Font : column.Font,
                FillPattern = cell.FillPattern.PatternStyle != FillPatternStyle.None ? cell.FillPattern : column.FillPattern,
                NumberFormat = cell.NumberFormat ?? column.NumberFormat
            };
        }

        internal ICellStyle ToNpoi(IWorkbook workbook, Dictionary<string, ICellStyle> styles, bool isDate)
        {
            string format = NumberFormat ?? (isDate ? "yyyy-mm-dd hh:mm:ss" : null);
            string key = string.Join("|", Borders.Borders, Borders.LineStyle, Font.Weight, FillPattern.PatternStyle, FillPattern.Color.ToArgb(), format);
            if (styles.TryGetValue(key, out ICellStyle style))
                return style;

            style = workbook.CreateCellStyle();
            BorderStyle line = Borders.LineStyle == LineStyle.Medium ? BorderStyle.Medium : Borders.LineStyle == LineStyle.Thick ? BorderStyle.Thick : BorderStyle.Thin;
            if ((Borders.Borders & MultipleBorders.Top) != 0) style.BorderTop = line;
            if ((Borders.Borders & MultipleBorders.Bottom) != 0) style.BorderBottom = line;
            if ((Borders.Borders & MultipleBorders.Left) != 0) style.BorderLeft = line;
            if ((Borders.Borders & MultipleBorders.Right) != 0) style.BorderRight = line;
            if (Font.Weight >= ExcelFont.BoldWeight)
            {
                IFont font = workbook.CreateFont();
                font.IsBold = true;
                style.SetFont(font);
            }
            if (FillPattern.PatternStyle == FillPatternStyle.Solid)
            {
                style.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
                if (style is XSSFCellStyle xssf)
                    xssf.SetFillForegroundColor(new XSSFColor(FillPattern.Color));
                else
                    style.FillForegroundColor = ((HSSFWorkbook)workbook).GetCustomPalette().FindSimilarColor(FillPattern.Color.R, FillPattern.Color.G, FillPattern.Color.B).Indexed;
            }
            if (format != null)
                style.DataFormat = workbook.CreateDataFormat().GetFormat(format);
            styles[key] = style;
            return style;
        }
    }
}
