/*
 * Maps pivot field areas between the framework's PivotFieldArea and the DevExpress grid's
 * FieldArea, in both directions. The class implements no interface, so callers invoke it directly.
 * Both methods cast their object argument straight to the source enum.
 */
using System;
using System.Windows;
using RalnoRa.Framework;

namespace RalnoRa.GC.Utils
{
    public class PivotGridFieldAreaToDXType
    {
        public DevExpress.Xpf.PivotGrid.FieldArea Convert(object value)
        {
            // Any value not listed here, including values outside the enum, falls through to
            // ColumnArea. Column and unknown areas therefore come out the same.
            switch ((PivotFieldArea)value)
            {
                case PivotFieldArea.RowArea:
                    return DevExpress.Xpf.PivotGrid.FieldArea.RowArea;
                case PivotFieldArea.FilterArea:
                    return DevExpress.Xpf.PivotGrid.FieldArea.FilterArea;
                case PivotFieldArea.DataArea:
                    return DevExpress.Xpf.PivotGrid.FieldArea.DataArea;
                case PivotFieldArea.Column:
                    return DevExpress.Xpf.PivotGrid.FieldArea.ColumnArea;
                default:
                    return DevExpress.Xpf.PivotGrid.FieldArea.ColumnArea;
            }
        }

        /// <summary>
        /// For the four listed areas, passing Convert's result back here returns the original
        /// PivotFieldArea.
        /// </summary>
        public RalnoRa.Framework.PivotFieldArea ConvertBack(object value)
        {

            switch ((DevExpress.Xpf.PivotGrid.FieldArea)value)
            {
                case DevExpress.Xpf.PivotGrid.FieldArea.RowArea:
                    return PivotFieldArea.RowArea;

                case DevExpress.Xpf.PivotGrid.FieldArea.FilterArea:
                    return PivotFieldArea.FilterArea;

                case DevExpress.Xpf.PivotGrid.FieldArea.DataArea:
                    return PivotFieldArea.DataArea;

                case DevExpress.Xpf.PivotGrid.FieldArea.ColumnArea:
                    return PivotFieldArea.Column;


                // Unlisted grid areas become Column, which keeps a round trip consistent with
                // Convert's fallback.
                default:
                    return PivotFieldArea.Column;
            }
        }
    }
}
