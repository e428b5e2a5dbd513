using System;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.Items;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using Xunit;

namespace Enterprise.Tests.Core
{
    [Collection(CoreSettingsCollection.Name)]
    public class ColumnsTests : IDisposable
    {
        private readonly UserBE _user = SystemSettings.CurrentUser;

        public ColumnsTests()
        {
            if (Localization.Language == null)
                Localization.Language = new Languages();
            SystemSettings.CurrentUser = new UserBE { IsAdmin = true, Preferences = new Preferences() };
        }

        public void Dispose()
        {
            SystemSettings.CurrentUser = _user;
        }

        [Fact]
        public void ListColumnsFollowTheEntityAttributes()
        {
            var columns = typeof(ItemIssueStock).GetColumns(BrowsableFlagTypes.InLists);

            // IssueGuid is Browsable(false); only the properties flagged for lists start visible.
            Assert.Equal(new[] { "ItemKeyId", "ItemDescription", "IssueId", "WarehouseId", "WarehouseDescription", "AvailableQuantity",
                "CustomerConsignmentQuantity", "SupplierConsignmentQuantity", "ReturnWeek", "ReturnYear", "RetailPrice" },
                columns.Select(c => c.FieldName));
            Assert.Equal(new[] { "ItemKeyId", "IssueId", "WarehouseDescription", "AvailableQuantity", "ReturnWeek", "ReturnYear" },
                columns.Where(c => c.Visible).Select(c => c.FieldName));
            Assert.Equal(new double[] { 100, 200, 100, 100, 200, 100, 200, 200, 150, 150, 150 }, columns.Select(c => c.Width));
            Assert.Equal(new[] { 1, 2, 3, 3, 4, 5, 6, 7, 8, 9, 10 }, columns.Select(c => c.VisibleIndex));
            Assert.Equal(Localization.Language.Translate(39602), columns[4].FieldCaption);
            Assert.Equal("WarehouseId", columns[3].FieldCaption);
            Assert.Equal("cell_entityLink", columns[0].CellTemplate);
            Assert.Equal("cell_quantity", columns[5].CellTemplateAttribute.DataTemplate);
        }

        [Fact]
        public void WhatAUserSeesFollowsPermissionsAndPreferences()
        {
            // Cost prices need the cost permission (admins hold every one).
            Assert.Contains(typeof(ItemBE).GetColumns(BrowsableFlagTypes.InLists), c => c.FieldName == "PurchasePrice");
            SystemSettings.CurrentUser = new UserBE { Preferences = new Preferences() };
            Assert.DoesNotContain(typeof(ItemBE).GetColumns(BrowsableFlagTypes.InLists), c => c.FieldName == "PurchasePrice");

            // Mail and web links show as plain text unless the user's preferences turn them on.
            var plain = typeof(EntityContactsBE).GetColumns(BrowsableFlagTypes.InLists).ToDictionary(c => c.FieldName);
            Assert.Null(plain["Email1"].CellTemplate);
            Assert.Null(plain["FaceBook"].CellTemplate);
            Assert.Equal("cell_skype", plain["Skype"].CellTemplate);
            SystemSettings.CurrentUser.Preferences.ShowMailToLink = true;
            SystemSettings.CurrentUser.Preferences.ShowWebHyperLink = true;
            var links = typeof(EntityContactsBE).GetColumns(BrowsableFlagTypes.InLists).ToDictionary(c => c.FieldName);
            Assert.Equal("cell_mailTo", links["Email1"].CellTemplate);
            Assert.Equal("cell_facebook", links["FaceBook"].CellTemplate);
        }

        [Fact]
        public void ObjectPropertiesOpenIntoTheirOwnColumns()
        {
            var columns = typeof(ItemBE).GetColumns(BrowsableFlagTypes.InLists).ToDictionary(c => c.FieldName);

            // ItemGroup is flagged for lists: its properties become columns under its caption,
            // hidden until chosen. BaseGroup is not, and stays one column.
            Assert.False(columns.ContainsKey("ItemGroup"));
            Assert.Equal(Localization.Language.Translate(30130) + "." + Localization.Language.Translate(1102), columns["ItemGroup.Description"].FieldCaption);
            Assert.False(columns["ItemGroup.Description"].Visible);
            Assert.True(columns.ContainsKey("BaseGroup"));
            Assert.DoesNotContain(columns.Keys, k => k.StartsWith("BaseGroup."));

            // Without flags (a process log) every browsable property is a visible column.
            var log = typeof(BackgroundProcess.DetailLog).GetColumns();
            Assert.Equal(new[] { "Icon", "Message", "Date" }, log.Select(c => c.FieldName));
            Assert.All(log, c => Assert.True(c.Visible));
            Assert.Equal(new double[] { 28, 100, 50 }, log.Select(c => c.Width));
        }

        [Fact]
        public void ADottedColumnOfAnUnsetObjectHasNoValue()
        {
            var groups = GlobalVars.GlobalListItemGroups;
            GlobalVars.GlobalListItemGroups = new System.Collections.Generic.List<ItemGroupBE>();
            try
            {
                // An item of no known group: its group's description column reads empty.
                var item = new ItemBE { KeyId = "A", Description = "Coffee" };
                Assert.Null(new Column { FieldName = "ItemGroup.Description" }.GetColumnValue(item));
                Assert.Null(typeof(ItemBE).GetValue("ItemGroup.Description", item));
            }
            finally
            {
                GlobalVars.GlobalListItemGroups = groups;
            }
        }
    }
}
