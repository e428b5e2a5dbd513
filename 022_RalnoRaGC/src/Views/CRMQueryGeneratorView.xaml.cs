/*
 * Builds saved CRM list queries from two pasted key lists. GetValues splits the text of txA or txB
 * into tab- and line-separated cells, and GetText flattens those cells into aValues or bValues.
 * The button handlers then take list A alone, list B alone, their intersection, or the keys found
 * in only one list. MakeQuery turns the chosen keys into a quoted WHERE KEYID IN clause. SaveQuery
 * stores that clause under the next free query id with txTitle as its description, shows a result
 * message and closes. Each handler reparses the text boxes it uses before reading the lists, so
 * they match the current text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for CrmQueryGeneratorView.xaml
    /// </summary>
    public partial class CrmQueryGeneratorView
    {
        /// <summary>
        /// Keys parsed from txA by GetText; cleared and refilled on every parse, duplicates kept in
        /// paste order.
        /// </summary>
        List<string> aValues = new List<string>();
        /// <summary>
        /// Keys parsed from txB, or from any editor not named txA, under the same rules.
        /// </summary>
        List<string> bValues = new List<string>();
        public CrmQueryGeneratorView()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Turns pasted spreadsheet-style text into a rows-by-columns grid whose width is the
        /// widest row; shorter rows leave trailing cells null. Example: "1\t2\r\n3" gives
        /// [["1","2"],["3",null]].
        /// </summary>
        private static string[,] GetValues(string clipboard)
        {
            // split on newlines
            string[] lines = new string[0];
            // Only CRLF separates rows, so text separated by bare LF stays a single row; blank
            // lines are dropped.
            lines = clipboard.Split(new string[] { "\r\n" },
               StringSplitOptions.RemoveEmptyEntries);

            // split on tabs
            string[] values = new string[0];
            if (lines.Length > 0)
            {
                values = lines[0].Split(new string[] { "\t" },
                   StringSplitOptions.RemoveEmptyEntries);
            }

            // set myArray dimensions based on the size of the
            // values found in clipboard
            int columns = values.Length;
            // Each row is split here only to measure it, because rows may hold different numbers
            // of cells.
            for (int i = 1; i < lines.Length; i++)
                columns = Math.Max(columns, lines[i].Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries).Length);
            string[,] myArray = new string[lines.Length, columns];

            for (int i = 0; i < lines.Length; i++)
            {
                // RemoveEmptyEntries collapses consecutive tabs, so an empty cell shifts later
                // values left: "a\t\tb" fills columns 0 and 1 only.
                values = lines[i].Split(new string[] { "\t" },
                   StringSplitOptions.RemoveEmptyEntries);
                for (int j = 0; j < values.Length; j++)
                {
                    myArray[i, j] = values[j];
                }
            }
            return myArray;
        }

        private void TextEdit_KeyDown(object sender, KeyEventArgs e)
        {  
        }

        private void GetText(object sender)
        {
            // The target list is chosen by the editor's Name, so only the control named txA fills
            // aValues.
            if ((sender as DevExpress.Xpf.Editors.TextEdit).Name == "txA")
                aValues.Clear();
            else
                bValues.Clear();

           string[,] currArr = GetValues((sender as DevExpress.Xpf.Editors.TextEdit).Text);
            for (int i = 0; i < currArr.GetLength(0); i++)
            {
                for (int j = 0; j < currArr.GetLength(1); j++)
                {
                    // Null cells are padding from rows shorter than the widest one and carry no
                    // key.
                    if (currArr[i, j] == null)
                        continue;
                    if ((sender as DevExpress.Xpf.Editors.TextEdit).Name == "txA")
                        aValues.Add(currArr[i, j]);
                    else
                        bValues.Add(currArr[i, j]);
                }
            }
        }

        /// <summary>
        /// Builds the filter from the keys in order, doubling any single quote inside a key.
        /// Example: [A, O'B] gives WHERE KEYID IN ( 'A','O''B' ). Every caller passes a non-empty
        /// list.
        /// </summary>
        private string MakeQuery(List<string> values)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("WHERE KEYID IN ( ");
            for (int i = 0; i < values.Count; i++)
            {
                sb.Append("'" + values[i].Replace("'", "''") + "'");
                if ((values.Count - 1) > i)
                    sb.Append(",");
            }
            sb.Append(" )");
            return sb.ToString();
        }

        private void SaveQuery(CrmQuery query)
        {
            CrmQueryPresenter sav = new CrmQueryPresenter();
            // The id is fetched before the try block, so an exception from this call is not
            // handled by the catch below.
            query.Id = sav.GetNextFreeCRMQueryId();
            try
            {
                // Saved, refused and exception outcomes each show a translated message containing
                // the description, and each closes the view.
                if (sav.Save(query, true))
                {
                    MessageDispatcher.ViewMessage(Language.Translate(34653), Language.Translate(34654, query.Description));
                    Close();
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34653), Language.Translate(34655, query.Description));
                    Close();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(Language.Translate(34653), Language.Translate(34656, query.Description));
                Close();
            }
        }

        private void Button_Click_A(object sender, RoutedEventArgs e)
        {
            // Reparses txA before validating the title, so aValues matches the current text even
            // when the title check stops the handler.
            GetText(txA);
            if (string.IsNullOrEmpty(txTitle.Text))
            {
                MessageDispatcher.Show(Language.Translate(34657));
                return;
            }

            if (aValues.Count > 0)
            {
                string qry = MakeQuery(aValues);
                CrmQuery qryObj = new CrmQuery();
                qryObj.Description = txTitle.Text;
                qryObj.Query = qry;
                qryObj.Type = CrmQuery.QueryType.ListView;
                SaveQuery(qryObj);
            }
            else
                MessageDispatcher.Show(Language.Translate(34658));
        }

        private void Button_Click_B(object sender, RoutedEventArgs e)
        {
            // Same flow as the A handler, but it parses txB and builds the query from bValues.
            GetText(txB);

            if (string.IsNullOrEmpty(txTitle.Text))
            {
                MessageDispatcher.Show(Language.Translate(34657));
                return;
            }
            if (bValues.Count > 0)
            {
                string uery = MakeQuery(bValues);
                CrmQuery qryObj = new CrmQuery();
                qryObj.Description = txTitle.Text;
                qryObj.Query = uery;
                qryObj.Type = CrmQuery.QueryType.ListView;
                SaveQuery(qryObj);
            }
            else
                MessageDispatcher.Show(Language.Translate(34658));
        }

        private void Button_Click_C(object sender, RoutedEventArgs e)
        {
            GetText(txA);
            GetText(txB);

            // Intersection: each A entry equal to some B entry is kept once per occurrence in A,
            // and the break stops at the first match. Comparison is case-sensitive. Example:
            // A=[1,2,2], B=[2,3] gives [2,2].
            List<string> C = new List<string>();
            for (int i = 0; i < aValues.Count; i++)
            {
                for (int j = 0; j < bValues.Count; j++)
                {
                    if (aValues[i].Equals(bValues[j]))
                    {
                        C.Add(aValues[i]);
                        break;
                    }
                }
            }
            if (string.IsNullOrEmpty(txTitle.Text))
            {
                MessageDispatcher.Show(Language.Translate(34657));
                return;
            }
            if (C.Count > 0)
            {
                string qry = MakeQuery(C);
                CrmQuery qryObj = new CrmQuery();
                qryObj.Description = txTitle.Text;
                qryObj.Query = qry;
                qryObj.Type = CrmQuery.QueryType.ListView;
                SaveQuery(qryObj);
            }
            else
                MessageDispatcher.Show(Language.Translate(34658));
        }

        private void Button_Click_NC(object sender, RoutedEventArgs e)
        {
            GetText(txA);
            GetText(txB);

            // Symmetric difference: first the A entries absent from B, repeats included, then the
            // B entries absent from A. Example: A=[1,2], B=[2,3,3] gives [1,3].
            List<string> C = new List<string>();
            for (int i = 0; i < aValues.Count; i++)
            {
                bool match = false;
                for (int j = 0; j < bValues.Count; j++)
                {
                    if (aValues[i].Equals(bValues[j]))
                    {
                        match = true;
                        break;
                    }
                }
                if (!match)
                    C.Add(aValues[i]);
            }
            for (int i = 0; i < bValues.Count; i++)
            {
                bool match = false;
                for (int j = 0; j < aValues.Count; j++)
                {
                    if (aValues[j].Equals(bValues[i]))
                    {
                        match = true;
                        break;
                    }
                }
                // The Contains check keeps a repeated B-only key from being added more than once.
                if (!match && !C.Contains(bValues[i]))
                    C.Add(bValues[i]);
            }

            if (string.IsNullOrEmpty(txTitle.Text))
            {
                MessageDispatcher.Show(Language.Translate(34657));
                return;
            }
            if (C.Count > 0)
            {
                string qry = MakeQuery(C);
                CrmQuery qryObj = new CrmQuery();
                qryObj.Description = txTitle.Text;
                qryObj.Query = qry;
                qryObj.Type = CrmQuery.QueryType.ListView;
                SaveQuery(qryObj);
            }
            else
                MessageDispatcher.Show(Language.Translate(34658));
        }

        private void Button_Click_Exit(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
