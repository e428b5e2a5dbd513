/*
 * Applies alignment and size from widget settings to GTK widgets. The alignment methods map the
 * settings' enums onto align fractions from 0 to 1 and leave the widget untouched when no
 * alignment is set. Width and height come either from a percentage of the binding control's own
 * requested size less 20, or from a direct value, depending on the control's sizing unit. Each
 * result then passes through the view scaling helpers, and each height method mirrors its width
 * counterpart.
 */
using Gtk;
using XRest.UI_Widget.Bindable.Types;
using RalnoRa.Utils;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    internal static class PositioningHelper
    {
        /// <summary>
        /// When no alignment is set, overrideAlign is applied if one is given; otherwise Xalign is
        /// left as is. Center gives 0.5, Right gives 1, and Left or any other value gives 0.
        /// </summary>
        public static void SetHorizontalAlignment(AlignableWidgetSettings alignmentSettings, Misc miscWidget, float? overrideAlign = null)
        {
            switch (alignmentSettings.HorizontalAlignment)
            {
                case null:
                    if (overrideAlign != null)
                    {
                        miscWidget.Xalign = overrideAlign.Value;
                    }
                    return;

                default:
                    miscWidget.Xalign = alignmentSettings.HorizontalAlignment switch
                    {
                        HorizontalAlignment.Center => 0.5f,
                        HorizontalAlignment.Right => 1f,
                        _ => 0f,
                    };
                    break;
            }
        }

        /// <summary>
        /// In the Entry version, an unset alignment leaves Xalign unchanged and there is no
        /// override; the mapping matches the Misc version.
        /// </summary>
        public static void SetHorizontalAlignment(AlignableWidgetSettings alignmentSettings, Entry entry)
        {
            switch (alignmentSettings.HorizontalAlignment)
            {
                case null:
                    break;
                default:
                    entry.Xalign = alignmentSettings.HorizontalAlignment switch
                    {
                        HorizontalAlignment.Center => 0.5f,
                        HorizontalAlignment.Right => 1f,
                        _ => 0f,
                    };
                    break;
            }
        }

        /// <summary>
        /// Top gives 0 and Bottom gives 1; any other set value gives 0.5, and an unset value leaves
        /// Yalign alone.
        /// </summary>
        public static void SetVerticalAlignment(AlignableWidgetSettings settings, Misc miscWidget)
        {
            switch (settings.VerticalAlignment)
            {
                case null:
                    return;

                default:
                    miscWidget.Yalign = settings.VerticalAlignment switch
                    {
                        VerticalAlignment.Top => 0f,
                        VerticalAlignment.Bottom => 1f,
                        _ => 0.5f,
                    };
                    break;
            }
        }

        ///<param name="overrideDefaultWidth">Width in pixels</param>
        public static void SetWidth(IBindingControl bindingControl, BaseWidgetSettings widgetSettings, Widget widget,
            int? overrideDefaultWidth = null)
        {
            int width;
            const int percentageSize = 100;
            // Space available to percentage widths: the control's WidthRequest passed through
            // scaleBase, minus 20.
            var winMaxAsignableSize = ViewUtils.scaleBase(bindingControl.WidthRequest) - 20;

            if (widgetSettings.Width != null)
            {
                if (bindingControl.WidgetSizing == SizeUnits.Percentage)
                {
                    // In percentage mode, a winMaxAsignableSize of 800 and a Width of 50 give 800
                    // * 0.5 = 400, truncated to int, before scaling.
                    width = (int)(winMaxAsignableSize * (widgetSettings.Width / percentageSize)).Value;
                }
                else
                {
                    // Any other sizing unit takes Width as a pixel count, and any fraction is
                    // dropped.
                    width = (int)widgetSettings.Width.Value;
                }
                widget.WidthRequest = ViewUtils.scale(width);
            }
            else if (overrideDefaultWidth != null)
            {
                // Without a Width, the override is used; with neither, WidthRequest stays as it
                // was.
                widget.WidthRequest = ViewUtils.scale(overrideDefaultWidth.Value);
            }
        }

        /// <summary>
        /// Returns the scaled pixel width without touching a widget, or 0 when Width is unset.
        /// </summary>
        public static int GetScaledPixelWidth(IBindingControl bindingControl, BaseWidgetSettings widgetSettings)
        {
            // Only ScaledPixels mode reads Width as pixels here; every other unit falls through to
            // the percentage formula below.
            if (bindingControl.WidgetSizing == SizeUnits.ScaledPixels)
            {
                if (widgetSettings.Width != null)
                {
                    return ViewUtils.scale((int)widgetSettings.Width.Value);
                }
            }

            int winMaxAsignableSize = ViewUtils.scaleBase(bindingControl.WidthRequest) - 20;
            if (widgetSettings.Width == null)
            {
                return 0;
            }

            // This uses integer arithmetic: a Width of 25.7 with a winMaxAsignableSize of 800
            // becomes 25 * 800 / 100 = 200 before scaling, and multiplying first keeps small
            // percentages from truncating to 0.
            return ViewUtils.scale((int)widgetSettings.Width.Value * winMaxAsignableSize / 100);
        }

        /// <summary>
        /// Height counterpart of SetWidth, using HeightRequest and the height scaling helpers; with
        /// neither a Height nor an override, HeightRequest is unchanged.
        /// </summary>
        public static void SetHeight(IBindingControl bindingControl, BaseWidgetSettings widgetSettings, Widget widget,
            int? overrideDefaultHeight = null)
        {
            int height;

            const int percentageSize = 100;
            var winMaxAsignableSize = ViewUtils.scaleBaseHeight(bindingControl.HeightRequest) - 20;

            if (widgetSettings.Height != null)
            {
                if (bindingControl.WidgetSizing == SizeUnits.Percentage)
                {
                    height = (int)(winMaxAsignableSize * (widgetSettings.Height / percentageSize)).Value;
                }
                else
                {
                    height = (int)widgetSettings.Height.Value;
                }
                widget.HeightRequest = ViewUtils.scaleHeight(height);
            }
            else if (overrideDefaultHeight != null)
            {
                widget.HeightRequest = ViewUtils.scaleHeight(overrideDefaultHeight.Value);
            }
        }

        /// <summary>
        /// Height counterpart of GetScaledPixelWidth, returning 0 when Height is unset.
        /// </summary>
        public static int GetScaledPixelHeight(IBindingControl bindingControl, BaseWidgetSettings widgetSettings)
        {
            if (bindingControl.WidgetSizing == SizeUnits.ScaledPixels)
            {
                if (widgetSettings.Height != null)
                {
                    return ViewUtils.scaleHeight((int)widgetSettings.Height.Value);
                }
            }

            int winMaxAsignableSize = ViewUtils.scaleBaseHeight(bindingControl.HeightRequest) - 20;
            if (widgetSettings.Height == null)
            {
                return 0;
            }

            return ViewUtils.scaleHeight((int)widgetSettings.Height.Value * winMaxAsignableSize / 100);
        }
    }
}
