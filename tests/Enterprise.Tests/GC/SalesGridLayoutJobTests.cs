using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The column widths of the document lines grid (SalesGridLayoutSettings, as PointOfSaleView
    /// and SalesDocumentDetailsUC keep them through ConfigProvider): saved when the screen closes
    /// or the user changes, read back per document type for the same user only.
    /// </summary>
    [Collection(Core.CoreSettingsCollection.Name)]
    public class SalesGridLayoutJobTests
    {
        [Fact]
        public void EachUserFindsTheWidthsTheyLeft()
        {
            UserBE previous = SystemSettings.CurrentUser;
            try
            {
                using var database = new Core.SalesDatabase();
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true };
                var left = new SalesGridLayoutSettings();
                left.DicConfiguration[3] = new Dictionary<string, double> { ["ItemKeyId"] = 120, ["Quantity"] = 60.5 };
                Assert.True(new ConfigProvider().Save(left));

                var read = new SalesGridLayoutSettings();
                Assert.True(new ConfigProvider().Get(read));
                Assert.Equal(60.5, read.DicConfiguration[3]["Quantity"]);
                Assert.Equal(120, read.DicConfiguration[3]["ItemKeyId"]);

                SystemSettings.CurrentUser = new UserBE { Id = 2 };
                var other = new SalesGridLayoutSettings();
                Assert.False(new ConfigProvider().Get(other));
                Assert.Empty(other.DicConfiguration);
            }
            finally
            {
                SystemSettings.CurrentUser = previous;
            }
        }
    }
}
