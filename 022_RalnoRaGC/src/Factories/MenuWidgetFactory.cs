/*
 * Builds menu widgets that pair a MenuWidgetView with a configuration owned by the current user.
 * BuildConfig supplies the configuration, and BuildWidget wraps both in a GenericWidget tagged
 * with this factory's key.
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
	[DisplayNameLocalized(38072)]
	public class MenuWidgetFactory : WidgetFactory
	{
		public MenuWidgetFactory() : base("MenuWidgetFactory", WidgetTypeId.Menu)
		{
		}

		public override IWidget BuildWidget(int ChartPalette = 0, bool isNew = false)
		{
			MenuWidgetConfig newConfig = BuildConfig();

			GenericWidget widget = new GenericWidget();
			// BuildConfig sets no Id, and the Guid made here is not copied into the configuration.
			widget.Id = Guid.NewGuid();
			widget.Configuration = newConfig;
			widget.Content = new MenuWidgetView();
			widget.Type = WidgetID.Menu;
			widget.SupportsConfig = true;
			widget.SupportsRefresh = false;
			widget.WidgetFactoryKey = this.WidgetKeyId;

			return widget;
		}

		private MenuWidgetConfig BuildConfig()
		{
			return new MenuWidgetConfig
			{
				PermissionType = PermissionTypes.CurrenUser,
				UserId = SystemSettings.CurrentUser.Id,
				Description = Enum.GetName(typeof(WidgetTypeId), WidgetTypeId.Menu),
			};
		}
	}
}
