using System.IO;
using System.Text;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    public class CsvFileTests
    {
        [Fact]
        public void ReaderSplitsSemicolonsAndUnquotesDoubledQuotes()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "P;\"Caf\u00e9 \"\"Lote\"\";A\";12,5\n");
                var row = new CsvRow();
                using (var reader = new CsvFileReader(path, Encoding.UTF8))
                {
                    Assert.True(reader.ReadRow(row));
                    Assert.False(reader.ReadRow(new CsvRow()));
                }
                Assert.Equal(new[] { "P", "Caf\u00e9 \"Lote\";A", "12,5" }, row.ToArray());
            }
            finally { File.Delete(path); }
        }
    }
}
