using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Entities.SMS;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The SMS program's bulk campaign as its screens chain the view models: a CSV file read by the
    /// import step, the phone column and a message with a [Column] variable chosen in the build
    /// step, one pending message a row with numbers in the list; then a message typed in the
    /// editor joins the list. Nothing is sent (the SMS service is outside).
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class SmsCampaignJobTests
    {
        [Fact]
        public void ACsvCampaignBecomesOneMessageARow()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "Name;Phone\nAna;911111111\nRui;\nEva;922222222,933333333\n");
                var import = new QuameVelImportViewModel { FilePath = file };
                Assert.True(import.Apply());

                var build = new QuameVelMessageBuildViewModel(import.Settings);
                build.Message = "Hello ";
                build.SelectedVariable = "Name";
                build.AddVar();
                Assert.False(build.Apply());
                build.PhoneColumn = "Phone";
                Assert.True(build.Apply());
                Assert.Equal("Hello Ana", build.GetMessagePreview());

                var screen = new QuameVelExtendedViewModel { SendViewModel = new QuameVelSendViewModel() };
                int changes = 0;
                screen.MessageDataChanged += (s, e) => changes++;
                screen.SetmportSettings(build.ImportSettings);
                screen.ProcessMessage();
                Assert.Equal(new[] { "Hello Ana", "Hello Eva" }, screen.Messages.Select(x => x.MessageText));
                Assert.Equal("922222222;933333333", screen.Messages[1].NumbersHolder);
                Assert.All(screen.Messages, x => Assert.Equal(SmsStatus.Pending, x.Status));

                var editor = screen.SendViewModel;
                editor.NumberList = "914444444;; 915555555";
                editor.CurrentSms.MessageText = "Hi";
                editor.ProcessNumbers();
                screen.AddToList(editor.CurrentSms);
                editor.NewSms();
                Assert.Equal("914444444;915555555", screen.Messages[2].NumbersHolder);
                Assert.Equal(string.Empty, editor.NumberList);
                Assert.Equal(2, changes);
            }
            finally
            {
                File.Delete(file);
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
