using System;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using Xunit;

namespace Enterprise.Tests.Core
{
    public class UtilsTests
    {
        [Theory]
        [InlineData("12,50", 12.5)]
        [InlineData("12.50", 12.5)]
        [InlineData("1.234,56", 1234.56)]
        [InlineData("-0,005", -0.005)]
        [InlineData("", 0)]
        [InlineData("2.00 €", 2)]
        [InlineData("R$ 1.234,56", 1234.56)]
        public void StringToDecimalReadsEitherSeparator(string text, double expected)
        {
            Assert.Equal((decimal)expected, StringUtils.StringToDecimal(text));
        }

        [Fact]
        public void StringToDecimalRefusesTextThatIsNoNumberUnlessErrorsAreIgnored()
        {
            Assert.Throws<FormatException>(() => StringUtils.StringToDecimal("abc"));
            Assert.False(StringUtils.TryGetDecimal("abc", out _));
            Assert.Equal(7m, "abc".StringToDecimalIgnoreErrors(7));
            Assert.Equal(0, StringUtils.StringToIntIgnoreErrors("12,5", 0));
        }

        [Fact]
        public void DatabaseVersionBecomesTheNumberOfTheInitSteps()
        {
            // The stored version 2.244 selects the steps from Version201735 (2244) on.
            Assert.Equal(2244, StringUtils.DecimalToFullInteger(2.244m, "N3"));
            Assert.Equal(2300, StringUtils.DecimalToFullInteger(2.3m, "N3"));
        }

        [Fact]
        public void DiscountsCompareByTheirSteps()
        {
            Assert.True(StringUtils.CompareDiscountString("10+5", "10,00+5.0"));
            Assert.True(StringUtils.CompareDiscountString("", "0"));
            Assert.False(StringUtils.CompareDiscountString("10+5", "5+10"));
        }

        [Fact]
        public void OptionalColumnsFallBackWhenAbsentOrNull()
        {
            var table = new DataTable();
            table.Columns.Add("Qty", typeof(string));
            table.Columns.Add("Price", typeof(decimal));
            table.Rows.Add("3", DBNull.Value);
            DataRow row = table.Rows[0];

            Assert.True(row.IsNullOrNotExists("Missing"));
            Assert.True(row.IsNullOrNotExists("Price"));
            Assert.Equal(3, row.GetValueOrFallback<int>("Qty"));
            Assert.Equal(9.5m, row.GetValueOrFallback("Price", 9.5m));
            using (var reader = table.CreateDataReader())
            {
                Assert.Equal(-1, reader.GetOrdinalIfExists("Missing"));
                Assert.True(reader.Read());
                Assert.Equal(4m, reader.GetValueOrFallback("Price", 4m));
                Assert.Equal("3", reader.GetValueOrFallback<string>("qty"));
            }
        }

        [Fact]
        public void AWindows1252XmlFileIsReadWithItsAccents()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, Encoding.GetEncoding(1252).GetBytes(
                    "<?xml version=\"1.0\" encoding=\"Windows-1252\"?>\n<string>Café à la carte</string>"));
                Assert.Equal("Café à la carte", Serialize.DeserializeFromXmlUtf8<string>(path));
            }
            finally { File.Delete(path); }
        }

        /// <summary>
        /// The process is asked to start again while it runs, with the progress window (which
        /// StartProcess then only shows): its work runs once.
        /// </summary>
        [Fact]
        public void ARunningBackgroundProcessIsNotStartedAgain()
        {
            int runs = 0;
            var release = new ManualResetEventSlim();
            var completed = new ManualResetEventSlim();
            var process = new BackgroundProcess(Guid.NewGuid(), (s, e) => { Interlocked.Increment(ref runs); release.Wait(5000); }, (s, e) => completed.Set());
            BackgroundProcessManager.Register(process);

            BackgroundProcessManager.StartProcess(process.Id, null);
            BackgroundProcessManager.StartProcess(process.Id, null, true);
            release.Set();

            Assert.True(completed.Wait(5000));
            Thread.Sleep(500);
            Assert.Equal(1, runs);
            Assert.Equal(ProcessStatus.Finish, process.Status);
        }

        /// <summary>
        /// ValueGenerator's id is the time of its call read as one number (hour, then minutes, seconds and
        /// milliseconds in their full width): over a second of calls each id lies between the clock before and after it.
        /// </summary>
        [Fact]
        public void AGeneratedIdIsTheTimeOfItsCall()
        {
            DateTime end = DateTime.Now.AddSeconds(1.1);
            for (DateTime before = DateTime.Now; before < end; before = DateTime.Now)
            {
                int id = RalnoRa.ValueGenerator.GetUniqueId();
                DateTime after = DateTime.Now;
                if (after.Date == before.Date)
                    Assert.InRange(id, int.Parse(before.ToString("Hmmssfff")), int.Parse(after.ToString("Hmmssfff")));
            }
        }
    }
}
