using System;
using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The point of sale's customer screen (SecondScreenViewModel, as PointOfSaleSecondScreenView
    /// joins it to the sale through SalesDocumentManager.SecondScreenDetailsAndTotalsRequest): the
    /// lines and total of the sale being entered, and the terminal's pictures shown in turn, the
    /// media filling the screen after the pause and giving way to the next change of the sale.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class SecondScreenJobTests
    {
        [Fact]
        public void TheCustomerScreenShowsTheSaleBeingEntered()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            SecondScreenViewModel customerScreen = null;
            EventHandler<RetailSecondScreenEventArgs> showSale = (s, e) => customerScreen.RefreshSecondScreenDetailsAndTotals(e.CurrentDocument);
            try
            {
                using (new SalesDatabase())
                {
                    new ConfigProvider().Save(new SecondScreenConfig { Active = true });
                    customerScreen = new SecondScreenViewModel();
                    Assert.True(customerScreen.SecondScreenConfig.Active);
                    SalesDocumentManager.SecondScreenDetailsAndTotalsRequest += showSale;

                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    IniFile.TerminalConfiguration.DefaultWarehouseId = 1;
                    var screen = new SalesDocumentViewModel(EDocumentType.Sales);
                    screen.AccountId = "C1";
                    SalesDocumentDetailManager lines = screen.PresenterRetail.SalesManager.DetailManager;
                    foreach (var (item, quantity) in new[] { ("A", 2m), ("B", 1m) })
                    {
                        screen.SelectNewDetail();
                        Assert.True(lines.SetItemID(item), string.Join("\n", dispatcher.Messages));
                        screen.NumericDataRequest = (s, e) => e.Value = quantity;
                        screen.GetNumericValue(new CommandParameter("numericQuantityValue"));
                        Assert.True(lines.ValidateDetail(true), string.Join("\n", dispatcher.Messages));
                        lines.Commit(true, false, true);
                    }

                    Assert.Equal(new[] { "A", "B" }, customerScreen.Details.Where(x => !string.IsNullOrEmpty(x.ItemKeyId)).Select(x => x.ItemKeyId).OrderBy(x => x));
                    Assert.Contains("25", customerScreen.TotalAmount);
                }
            }
            finally
            {
                SalesDocumentManager.SecondScreenDetailsAndTotalsRequest -= showSale;
                MessageDispatcher.Dispatcher = previous;
            }
        }

        [Fact]
        public void ThePicturesTakeTurnsAndFillTheScreenUntilTheSaleChanges()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "second-screen-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                foreach (var name in new[] { "b.jpg", "a.png", "c.mp4", "notes.txt" })
                    File.WriteAllText(Path.Combine(folder, name), string.Empty);

                using (new SalesDatabase())
                {
                    new ConfigProvider().Save(new SecondScreenConfig { Active = true, Path = folder, Timeout = 60, PauseActive = true, PauseTime = 10 });
                    var customerScreen = new SecondScreenViewModel();
                    customerScreen.LoadAllMedia();
                    Assert.Equal(new[] { "a.png", "b.jpg" }, customerScreen.Media.Select(Path.GetFileName));
                    Assert.Equal("a.png", Path.GetFileName(customerScreen.CurrentMedia));
                    customerScreen.PlayNextMedia();
                    customerScreen.PlayNextMedia();
                    Assert.Equal("a.png", Path.GetFileName(customerScreen.CurrentMedia));

                    customerScreen.SecondScreenConfig.UseVideoPlayer = true;
                    customerScreen.LoadAllMedia();
                    Assert.Equal(new[] { "a.png", "b.jpg", "c.mp4" }, customerScreen.Media.Select(Path.GetFileName));
                    customerScreen.PlayNextMedia();
                    customerScreen.PlayNextMedia();
                    Assert.True(customerScreen.CurrentMediaIsVideo);

                    int countdowns = 0;
                    customerScreen.ResetLeftPanelMarginRequest += (s, e) => countdowns++;
                    customerScreen.ImageFrameWidth = 960;
                    customerScreen.ImageFrameHeight = 540;
                    customerScreen.InitializeSecondScreenDimensions(1920, 1080, 600);
                    customerScreen.AdjustMediaFrameSize();
                    Assert.True(customerScreen.IsFullScreen);
                    Assert.Equal(1920, customerScreen.ImageFrameWidth);

                    customerScreen.RefreshSecondScreenDetailsAndTotals(new SalesDocument());
                    Assert.False(customerScreen.IsFullScreen);
                    Assert.Equal(960, customerScreen.ImageFrameWidth);
                    Assert.Equal(540, customerScreen.ImageFrameHeight);
                    Assert.Equal(2, countdowns);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
