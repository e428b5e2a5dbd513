/*
 * A two-way multi-value converter between four bound values and an OfferTicketDetailMovement.
 * Convert needs two OfferTicketDocumentDetail collections, a detail and a quantity, and returns
 * null when any of them is null or of the wrong type. ConvertBack returns five values: both
 * collections, the source detail, the quantity and a target detail. Each detail is chosen by
 * matching ItemKeyId with the movement's detail, falling back to the first element.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Views.CustomControls;

namespace RalnoRa.GC.Views.OfferTicketPrintConverters
{
    public class OfferTicketDetailMovementConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && 
                values.Length >= 4 && 
                values[0] != null &&
                values[1] != null &&
                values[2] != null &&
                values[3] != null &&
                values[0] is ObservableCollection<OfferTicketDocumentDetail> &&
                values[1] is ObservableCollection<OfferTicketDocumentDetail> &&
                values[2] is OfferTicketDocumentDetail)
            {
                int quantity;
                // A boxed int is used directly; any other value is parsed from its text, with 1 on
                // failure. For example, "3" gives 3 and "abc" gives 1.
                if(values[3] is int)
                {
                    quantity = (int)values[3];
                }
                else
                {
                    if (!int.TryParse(values[3].ToString(), out quantity))
                    {
                        quantity = 1;
                    }
                }
                return new OfferTicketDetailMovement((ObservableCollection<OfferTicketDocumentDetail>)values[0], (ObservableCollection<OfferTicketDocumentDetail>)values[1], (OfferTicketDocumentDetail)values[2], quantity);
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            if (value != null && value is RalnoRa.GC.Views.CustomControls.OfferTicketDetailMovement)
            {
                OfferTicketDetailMovement otdm = (OfferTicketDetailMovement)value;
                
                OfferTicketDocumentDetail sourceOTDD = null;
                OfferTicketDocumentDetail targetOTDD = null;
                int quantity = otdm.Quantity;
                // The source detail is the one with the movement detail's ItemKeyId, and if it
                // holds less than the requested quantity, quantity becomes 1 (source 2, requested
                // 5 gives 1). With no match or no detail, the first source element is taken with
                // quantity 1.
                if (otdm.Source != null && otdm.Source.Count > 0)
                {
                    if (otdm.Detail != null)
                    {
                        sourceOTDD = otdm.Source.FirstOrDefault(x => x.ItemKeyId == otdm.Detail.ItemKeyId);
                        if (sourceOTDD != null)
                        {
                            if(sourceOTDD.Quantity < otdm.Quantity)
                            {
                                quantity = 1;
                            }
                        }
                        else
                        {
                            sourceOTDD = otdm.Source[0];
                            quantity = 1;
                        }
                    }
                    else
                    {
                        sourceOTDD = otdm.Source[0];
                        quantity = 1;
                    }
                }
                // The target uses the same matching but never changes the quantity; a null or
                // empty collection leaves the detail null.
                if (otdm.Target != null && otdm.Target.Count > 0)
                {
                    if (otdm.Detail != null)
                    {
                        targetOTDD = otdm.Target.FirstOrDefault(x => x.ItemKeyId == otdm.Detail.ItemKeyId);
                        if (targetOTDD == null)
                        {
                            targetOTDD = otdm.Target[0];
                        }
                    }
                    else
                    {
                        targetOTDD = otdm.Target[0];
                    }
                }
                return new object[] { otdm.Source, otdm.Target, sourceOTDD, quantity, targetOTDD };
            }
            // Anything other than a movement yields five nulls, one for each converter slot.
            return new object[5];
        }
    }
}
