/*
 * Builds image widgets: GenericWidget instances whose ImageView is keyed by the configuration's
 * Id. One overload makes a new configuration for the current user. The other rebuilds a widget
 * from a saved configuration, which must be an ImageWidgetConfig.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Views.Widgets;
using System.Windows;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Factories
{
	[DisplayNameLocalized(32957)]
	public class ImageWidgetFactory : WidgetFactory
	{
		public ImageWidgetFactory() : base("ImageWidgetFactory", WidgetTypeId.Image)
		{
			Thumbnail = new Uri("32x32/picture_frame.png", UriKind.Relative);
		}

		public override IWidget BuildWidget(int ChartPalette = 0, bool isNew = false)
		{
			ImageWidgetConfig newConfig = new ImageWidgetConfig
			{
				Id = Guid.NewGuid(),
				PermissionType = PermissionTypes.CurrenUser,
				UserId = SystemSettings.CurrentUser.Id,
				Description = Enum.GetName(typeof(WidgetTypeId), WidgetTypeId.Image),
			};

			GenericWidget widget = new GenericWidget();
			widget.Id = newConfig.Id;
			// The view gets only the id, not the configuration, so the widget, its configuration
			// and the image view all share one Guid.
			widget.Content = new ImageView(newConfig.Id);
			widget.Type = WidgetID.Image;
			widget.SupportsConfig = true;
			widget.SupportsRefresh = false;
			widget.Configuration = newConfig;

			return widget;
		}

		public override IWidget BuildWidget(IConfigExtended config, int ChartPalette = 0, bool isNew = false)
		{
			// This is a direct cast, so any other IConfigExtended type throws
			// InvalidCastException.
			ImageWidgetConfig widgetConfig = (ImageWidgetConfig)config;

			GenericWidget widget = new GenericWidget();
			widget.Id = widgetConfig.Id;
			widget.Content = new ImageView(widgetConfig.Id);
			widget.Type = WidgetID.Image;
			widget.SupportsConfig = true;
			widget.SupportsRefresh = false;
			widget.Configuration = widgetConfig;

			return widget;
		}
	}
}
