using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using RalnoRa.GC.HtmlEngine;
using RalnoRa.Utils;
using TextVariableGenerator = RalnoRa.Utils.Engines.TextVariableGenerator;
using RalnoRa.Utils.Printing;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The HTML engine (010) fills the variables of an e-mail, SMS or text layout with the values of
    /// a sample object before its preview and designer show it. Preview and Design open WPF windows,
    /// which do not run here, so the steps they run first are called directly: picking the sample
    /// out of what the caller passed (GetCorrectLayoutData), replacing the layout's variables
    /// (GetProcessedStream) and the replacement of a text (ReplaceVariables). They are private to
    /// the engine, so they are reached by reflection; none of them touches a WPF type.
    /// </summary>
    public class HtmlEngineTests
    {
        public class Recipient
        {
            public string Name { get; set; }
            public decimal Balance { get; set; }
            public string Phone { get; set; }
        }

        public class RecipientsReport : GenericReport
        {
        }

        private static object Call(string method, params object[] args)
        {
            MethodInfo m = typeof(Engine).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static);
            Assert.NotNull(m);
            try
            {
                return m.Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        private static Stream Text(string text)
        {
            return new MemoryStream(new UTF8Encoding(false).GetBytes(text));
        }

        private static string Filled(Layout layout, object sample)
        {
            var stream = (Stream)Call("GetProcessedStream", layout, sample, null);
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        [Fact]
        public void AnHtmlLayoutHasItsEncodedVariablesReplacedByTheSampleValues()
        {
            var layout = new Layout
            {
                Name = "Reminder",
                LayoutType = LayoutTypes.Html,
                Content = Text("<p>Dear &lt;&lt;Recipient.Name&gt;&gt;, you owe &lt;&lt;Recipient.Balance&gt;&gt;.</p>"
                    + "<p>&lt;&lt;Recipient.Unknown&gt;&gt; &lt;&lt;Recipient.Phone&gt;&gt; <<Recipient.Name>></p>")
            };
            var sample = new Recipient { Name = "Ana Lopes", Balance = 12m, Phone = null };

            string html = Filled(layout, sample);

            // Known variables take the sample's values; a variable the object does not have and one
            // whose value is null stay as written; in an HTML layout only the encoded brackets mark
            // a variable.
            Assert.Equal("<p>Dear Ana Lopes, you owe 12.</p>"
                + "<p>&lt;&lt;Recipient.Unknown&gt;&gt; &lt;&lt;Recipient.Phone&gt;&gt; <<Recipient.Name>></p>", html);
        }

        [Fact]
        public void AnSmsLayoutStoredWithItsSubjectHasItsPlainVariablesReplaced()
        {
            var stored = new TextLayout { Subject = "Payment" };
            stored.SetContentString("Hello <<Recipient.Name>>: <<Recipient.Balance>> due. &lt;&lt;Recipient.Name&gt;&gt;");
            var layout = new Layout { Name = "Sms", LayoutType = LayoutTypes.SMS, Content = stored.ToStream() };

            string sms = Filled(layout, new Recipient { Name = "Rui", Balance = 3m });

            // The text is the stored content alone (not the subject), and only <<...>> marks a
            // variable outside HTML.
            Assert.Equal("Hello Rui: 3 due. &lt;&lt;Recipient.Name&gt;&gt;", sms);
        }

        [Fact]
        public void NoSampleGivesNoStream()
        {
            var layout = new Layout { LayoutType = LayoutTypes.Html, Content = Text("&lt;&lt;Recipient.Name&gt;&gt;") };
            Assert.Null(Call("GetProcessedStream", layout, null, null));
        }

        [Fact]
        public void ReplacingATextEmptiesTheVariablesWithoutValue()
        {
            var variables = new TextVariableGenerator().GetVariables(new Recipient { Name = "Ana", Phone = null });

            Assert.Equal("Ana / ", Call("ReplaceVariables", "&lt;&lt;Recipient.Name&gt;&gt; / &lt;&lt;Recipient.Phone&gt;&gt;", variables, true));
            Assert.Equal("Ana / ", Call("ReplaceVariables", "<<Recipient.Name>> / <<Recipient.Phone>>", variables, false));
            Assert.Equal("", Call("ReplaceVariables", null, variables, true));
        }

        [Fact]
        public void TheSampleIsTheFirstEntryOfAListOrANewOneWhenTheListIsEmpty()
        {
            var first = new Recipient { Name = "first" };
            var list = new List<Recipient> { first, new Recipient { Name = "second" } };
            Assert.Same(first, Call("GetCorrectLayoutData", list, null, 0));

            object created = Call("GetCorrectLayoutData", new List<Recipient>(), null, 0);
            Assert.IsType<Recipient>(created);

            var report = new RecipientsReport { Details = list };
            Assert.Same(first, Call("GetCorrectLayoutData", report, null, 0));
            Assert.Null(Call("GetCorrectLayoutData", new RecipientsReport { Details = new List<Recipient>() }, null, 0));
        }

        [Fact]
        public void TheSampleOfADataViewIsItsFirstRowAsAnObjectWhoseColumnsAreVariables()
        {
            var table = new DataTable("Debtors");
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Balance", typeof(decimal));
            table.Rows.Add("Ana", 10m);
            table.Rows.Add("Rui", 20m);

            object sample = Call("GetCorrectLayoutData", table.DefaultView, null, 0);
            Assert.NotNull(sample);
            string type = sample.GetType().Name;

            var layout = new Layout { LayoutType = LayoutTypes.SMS, Content = Text("<<" + type + ".Name>> owes <<" + type + ".Balance>>") };
            Assert.Equal("Ana owes 10", Filled(layout, sample));

            Assert.Null(Call("GetCorrectLayoutData", table.Clone().DefaultView, null, 0));
        }
    }
}
