/*
 * Builds news feed widgets: a GenericWidget showing a NewsFeedView under a new Guid, with no
 * configuration object and with configuration and refresh both turned off.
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
    [DisplayNameLocalized(32956)]
    public class NewsFeedWidgetFactory : WidgetFactory
    {
        public NewsFeedWidgetFactory() : base("NewsFeedWidgetFactory", WidgetTypeId.Feed)
        {

        }

        public override IWidget BuildWidget(int ChartPalette = 0, bool isNew = false)
        {
            GenericWidget widget = new GenericWidget();
            widget.Id = Guid.NewGuid();
            widget.Content = new NewsFeedView();
            widget.Type = WidgetID.Feed;
            // No Configuration is assigned here, so it stays at whatever GenericWidget starts
            // with.
            widget.SupportsConfig = false;
            widget.SupportsRefresh = false;
            widget.WidgetFactoryKey = this.WidgetKeyId;

            return widget;
        }


    }
}
