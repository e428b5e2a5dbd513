using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest
{
    /// <summary>
    /// A payment screen button: an image (when a path is given) beside the texts, placed by imagePosition, and
    /// three labels: LabelText (the payment type or title), LabelValue (the amount) and LabelConvertion (the
    /// currency symbol). It carries the payment type it stands for, the amount put on it (Value) and the voucher
    /// that pays it. Clicks arrive as ButtonReleaseEvent, as on any EventBox.
    /// </summary>
    public class XDButton : EventBox
    {
        public XDButton(string imagePath, int width, int height, Position imagePosition, bool keepImageProportions)
            : this(imagePath, width, height, imagePosition, keepImageProportions, true)
        {
        }

        private XDButton(string imagePath, int width, int height, Position imagePosition, bool keepImageProportions, bool withTexts)
        {
            WidthRequest = width;
            HeightRequest = height;
            LabelText = new Label { Xalign = 0f };
            LabelValue = new Label { Xalign = 1f };
            LabelConvertion = new Label { Xalign = 1f };

            var texts = new VBox(false, 0);
            texts.PackStart(LabelText, true, true, 0);
            var amount = new HBox(false, 4);
            amount.PackStart(LabelValue, true, true, 0);
            amount.PackStart(LabelConvertion, false, false, 0);
            texts.PackStart(amount, true, true, 0);

            Image image = null;
            // Above or below the texts, the image has the height they leave (their lines, the border of 4 and the spacing
            // of 2); a button of its image alone gives it the whole height.
            texts.ShowAll();
            int side = System.Math.Min(width, height - (withTexts && (imagePosition == Position.Top || imagePosition == Position.Bottom) ? texts.SizeRequest().Height + 10 : 0));
            if (!string.IsNullOrEmpty(imagePath) && side > 0)
            {
                image = keepImageProportions ? GTKViewUtils.GenerateImageNotStretch(imagePath, side, side) : GTKViewUtils.GenerateImage(imagePath, side, side);
            }

            Box content = imagePosition == Position.Left || imagePosition == Position.Right ? (Box)new HBox(false, 4) : new VBox(false, 2);
            if (image != null && imagePosition != Position.Right && imagePosition != Position.Bottom)
                content.PackStart(image, false, false, 0);
            content.PackStart(texts, true, true, 0);
            if (image != null && (imagePosition == Position.Right || imagePosition == Position.Bottom))
                content.PackStart(image, false, false, 0);
            content.BorderWidth = 4;
            Add(content);
            ShowAll();
        }

        /// <summary>A button that shows only its image.</summary>
        public XDButton(string imagePath, int width, int height, bool keepImageProportions)
            : this(imagePath, width, height, Position.Top, keepImageProportions, false)
        {
        }

        public Label LabelText { get; }

        public Label LabelValue { get; }

        public Label LabelConvertion { get; }

        public decimal Value { get; set; }

        public PaymentTypeBE PaymentType { get; set; }

        public VoucherPaymentDetail VoucherPaymentDetail { get; set; }
    }
}
