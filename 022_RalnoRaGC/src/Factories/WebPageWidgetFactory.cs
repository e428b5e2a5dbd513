/*
 * Builds web page widgets. BuildDefaultReportConfig produces a configuration for the current user
 * with a new Guid, and BuildWidget wraps it in a GenericWidget whose WebPage view receives that
 * same configuration object.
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
	[DisplayNameLocalized(32958)]
	public class WebPageWidgetFactory : WidgetFactory
	{
		public WebPageWidgetFactory() : base("WebPageWidgetFactory", WidgetTypeId.Url)
		{
			Thumbnail = new Uri("32x32/internet.png", UriKind.Relative);
		}

		public override IWidget BuildWidget(int ChartPalette = 0, bool isNew = false)
		{
            // The cast relies on BuildDefaultReportConfig returning a WebPageWidgetConfig, as this
            // class's override does.
            WebPageWidgetConfig newConfig = (WebPageWidgetConfig)BuildDefaultReportConfig();

            GenericWidget widget = new GenericWidget();
			widget.Id = newConfig.Id;
			widget.Configuration = newConfig;
			widget.Content = new WebPage(newConfig);
			widget.Type = WidgetID.Url;
			widget.SupportsConfig = true;
			widget.SupportsRefresh = false;
			widget.WidgetFactoryKey = this.WidgetKeyId;

			return widget;
		}

        /// <summary>
        /// Can also be called on its own to get a default configuration without a widget. Each call
        /// yields a new Guid.
        /// </summary>
        public override IConfigExtended BuildDefaultReportConfig()
        {
            return new WebPageWidgetConfig
            {
                Id = Guid.NewGuid(),
                PermissionType = PermissionTypes.CurrenUser,
                UserId = SystemSettings.CurrentUser.Id,
                Description = Enum.GetName(typeof(WidgetTypeId), WidgetTypeId.Url),
            };
        }
    }
}
