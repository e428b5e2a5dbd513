/*
 * Maps a B2BDocumentStatus value to a pack URI string for a 16x16 icon, for use in a WPF binding.
 * The conversion is one-way: ConvertBack returns null whatever it is given.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using RalnoRa.Entities.B2B;

namespace RalnoRa.GC.Utils
{
  public class B2BDocumentStatusToIconConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {

      // A null value fails this type test too, so null input also yields null.
      if (!(value is B2BDocumentStatus))
      {
        return null;
      }

      var status = (B2BDocumentStatus)value;
      string image = null;

      switch (status)
      {
        case B2BDocumentStatus.Integrated:
          // These are pack URIs into RalnoRa.Resources, returned as strings. The binding target
          // must accept a URI string, for example Image.Source.
          image = "pack://application:,,,/RalnoRa.Resources;component/Images/16X16/arrow_download.png";
          break;
        case B2BDocumentStatus.Sent:
          image = "pack://application:,,,/RalnoRa.Resources;component/Images/16X16/arrow_upload.png";
          break;
        case B2BDocumentStatus.Pending:
          image = "pack://application:,,,/RalnoRa.Resources;component/Images/16X16/warning.png";
          break;
        case B2BDocumentStatus.NotEligibleToSend:
          image = "pack://application:,,,/RalnoRa.Resources;component/Images/16X16/info.png";
          break;
      }

      // Any status without a case above leaves image null, so no icon is shown.
      return image;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return null;
    }
  }
}
