using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Enterprise.Tests.Core;
using XRest;
using PosWindow = XRest.MainWindow;
using Xunit;

namespace Enterprise.Tests.XRest
{
    public partial class PosSessionJobTests
    {
        private static readonly Regex GridMade = new Regex(@"(?:(?<target>\w+)\s*=\s*)?\bnew\s+(?:XRest\.)?(?<grid>DataGridList|XDctrListView|XDctrListFilter|XDctrGridView|QuickListSearchUI)<(?<type>[\w.]+)>\s*\(|(?<target>\w+)\s*=\s*(?<grid>GetNewDataGrid|GetNewGridView)(?:<(?<type>[\w.]+)>)?\s*\(");
        private static readonly string[] NotColumns = { "Select", "ToList", "ToArray", "Clone", "this" };

        /// <summary>
        /// Every grid that a screen of the POS (036) names, or of 034 and 014 that share its table widgets, is built, with an empty list of its row type, through the
        /// grid classes it names (DataGridList and XDctrListFilter on the ListManager, XDctrListView, XDctrGridView and
        /// QuickListSearchUI on XDctrGridViewColumn.Settings) with the columns its source gives (read from the screen's
        /// own lines: the column texts "caption,member,...", the settings' fields, and the columns of a quick search's
        /// kind): every column is a member of the row type; ListManager throws on a missing one, the other grids leave
        /// it out.
        /// </summary>
        [Fact]
        public void EveryGridAScreenNamesHasItsColumnsInItsRowType()
        {
            string root = Path.Combine(SalesDatabase.PartFolder("036_XRest"), "..");
            var left = new HashSet<string>(new[] { "pending", "out" }.SelectMany(list => File.ReadAllLines(Path.Combine(root, "build", list, "xd.txt")))
                .Select(line => Path.GetFullPath(Path.Combine(root, line.Split('#')[0].Trim()))));
            var faults = new List<string>();
            int grids = 0;
            foreach (string part in new[] { "036_XRest", "034_SytaRix", "014_DalnoTo" })
            {
                Dictionary<string, string> code = Directory.GetFiles(Path.Combine(root, part, "src"), "*.cs", SearchOption.AllDirectories)
                    .Where(file => !left.Contains(Path.GetFullPath(file))).ToDictionary(file => file, file => WithoutComments(File.ReadAllText(file)));
                foreach (KeyValuePair<string, string> file in code)
                    foreach (Match made in GridMade.Matches(file.Value))
                    {
                        string where = Path.GetFileName(file.Key) + ":" + (file.Value.Take(made.Index).Count(c => c == '\n') + 1) + " " + made.Groups["grid"].Value;
                        List<string> missing = MissingColumns(code, file.Value, made, out Type row);
                        grids += missing == null ? 0 : 1;
                        faults.AddRange((missing ?? new List<string>()).Select(column => where + "<" + row?.Name + ">: " + column));
                    }
            }
            Assert.True(grids > 250, grids.ToString());
            Assert.True(faults.Count == 0, string.Join("\n", faults));
        }

        /// <summary>
        /// The columns that the grid made here lacks (its type, when not found); null where it is made of a type parameter
        /// or its columns are made at run time.
        /// </summary>
        private static List<string> MissingColumns(Dictionary<string, string> code, string file, Match made, out Type row)
        {
            string grid = made.Groups["grid"].Value;
            string typeName = made.Groups["type"].Success ? made.Groups["type"].Value
                : Regex.Match(file, @"\w+<(\w+)>\s+" + made.Groups["target"].Value + @"\b").Groups[1].Value;
            row = typeName == "T" ? null : RowType(typeName, file);
            if (typeName == "T")
                return null;
            if (row == null)
                return new List<string> { "no type " + typeName };
            List<string> arguments = Split(Enclosed(file, made.Index + made.Length - 1, '(', ')'));
            string[] columns = arguments.Skip(grid == "XDctrListFilter" ? 2 : 1).Select(a => Regex.Replace(a, @"^\s*\w+\s*:(?!:)", ""))
                .SelectMany(a => Elements(a, ClassCode(code, file), new HashSet<string>())).Distinct()
                .Select(e => SettingsField(e) ?? ColumnMember(e, grid != "DataGridList"))
                .Where(c => c != null).ToArray();
            Match kind = Regex.Match(arguments.ElementAtOrDefault(2) ?? "", @"QuickSearchTypes\.(\w+)");
            if (grid == "QuickListSearchUI" && columns.Length == 0 && kind.Success)
            {
                object search = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(QuickListSearchUI<>).MakeGenericType(row));
                columns = ((IEnumerable<XDctrGridViewColumn.Settings>)search.GetType().GetMethod("GetColumnsFromType", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(search, new object[] { Enum.Parse(typeof(QuickSearchTypes), kind.Groups[1].Value) })).Select(s => s.Field).ToArray();
            }
            return columns.Length == 0 ? null : Build(grid, row, columns).ToList();
        }

        /// <summary>The columns that the grid built with them lacks.</summary>
        private static IEnumerable<string> Build(string grid, Type row, string[] columns)
        {
            IList empty = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(row));
            if (grid == "XDctrListView")
                return columns.Where(c => ((XDctrListView)Activator.CreateInstance(typeof(XDctrListView<>).MakeGenericType(row), empty, new[] { "c," + c + ",left" }))
                    .GetDataTable().Columns.Count == 0);
            if (grid.Contains("GridView") || grid == "QuickListSearchUI")
            {
                var missing = new List<string>();
                foreach (string column in columns)
                {
                    var settings = new List<XDctrGridViewColumn.Settings> { new XDctrGridViewColumn.Settings(column) };
                    var view = Activator.CreateInstance(typeof(XDctrGridView<>).MakeGenericType(row), empty, null, settings, false, false);
                    if (((IList)typeof(XDctrGridView).GetField("_columns", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view)).Count == 0)
                        missing.Add(column);
                }
                return missing;
            }
            return columns.Where(c =>
            {
                try
                {
                    Activator.CreateInstance(typeof(global::DalnoTo.DataGridList<>).MakeGenericType(row), empty, new[] { "c," + c + ",left" }, null);
                    return false;
                }
                catch (TargetInvocationException e) when (e.InnerException is KeyNotFoundException)
                {
                    return true;
                }
            });
        }

        /// <summary>The type a screen names, as its usings and namespace find it.</summary>
        private static Type RowType(string name, string code)
        {
            Match alias = Regex.Match(code, @"\busing\s+" + name + @"\s*=\s*([\w.]+)\s*;");
            name = alias.Success ? alias.Groups[1].Value : name;
            var spaces = new HashSet<string>(Regex.Matches(code, @"(?m)^\s*(?:using|namespace)\s+([\w.]+)\s*;?").Cast<Match>().Select(m => m.Groups[1].Value)) { "XRest", "" };
            Type[] found = new[] { typeof(PosWindow).Assembly, typeof(RalnoRa.Entities.Entity).Assembly, typeof(global::DalnoTo.PhraseModel).Assembly }.SelectMany(a => a.GetTypes())
                .Where(t => ("." + t.FullName.Replace('+', '.')).EndsWith("." + name)).ToArray();
            Type[] seen = found.Where(t => spaces.Contains(t.Namespace ?? "") || t.FullName.Replace('+', '.') == name || name.Contains('.')).ToArray();
            return (seen.Length > 0 ? seen : found).FirstOrDefault();
        }

        /// <summary>The member of a column text "caption,member,alignment,...", where it is written out.</summary>
        private static string ColumnMember(string element, bool trimmed)
        {
            Match definition = Regex.Match(element, @"GetDataGridColumnDefinition\(\s*""[^""]*""\s*,\s*""(\w+)""");
            if (definition.Success)
                return definition.Groups[1].Value;
            if (!element.Contains('"'))
                return null;
            string[] parts = Literal(element).Split(',');
            if (parts.Length < 2 || parts[1].Contains('\u0001'))
                return null;
            return trimmed ? parts[1].Trim() : parts[1];
        }

        /// <summary>The field of a column's settings (XDctrGridViewColumn.Settings or the framework's Column).</summary>
        private static string SettingsField(string element)
        {
            Match made = Regex.Match(element, @"^\s*new\s*(?:(?:XDctrGridViewColumn\.|RalnoRa\.Framework\.)?(?:Settings|Column))?\s*\(\s*(?:""(?<field>[^""]*)""|nameof\((?:[\w.]*\.)?(?<field>\w+)\))");
            return made.Success ? made.Groups["field"].Value : null;
        }

        /// <summary>
        /// The items an expression gives: those of its initializer, or of what the name it stands for is set to, or
        /// itself.
        /// </summary>
        private static IEnumerable<string> Elements(string expression, string code, HashSet<string> seen)
        {
            string trimmed = expression.Trim();
            int brace = TopLevel(trimmed, '{');
            if (brace >= 0 && !trimmed.StartsWith("(") && !Regex.IsMatch(trimmed, @"^new\s*[\w.]*\s*\(\s*""") && !trimmed.StartsWith("\""))
                return Split(Enclosed(trimmed, brace, '{', '}'));
            Match name = Regex.Match(trimmed, @"^(?:[\w.]+\.)?(?<name>[A-Za-z_]\w*)(?:\s*\.\s*(?:Select|ToList|ToArray|Clone)\b.*)?$", RegexOptions.Singleline);
            if (!name.Success || trimmed.StartsWith("new "))
                return new[] { trimmed };
            string member = name.Groups["name"].Value;
            if (NotColumns.Contains(member) || !seen.Add(member))
                return new string[0];
            var items = new List<string>();
            foreach (Match set in Regex.Matches(code, @"\b" + member + @"\s*(?:=(?![=>])|=>|\{\s*get\s*(?:=>|\{\s*return\b))"))
                items.AddRange(Elements(Statement(code, set.Index + set.Length), code, seen));
            foreach (Match add in Regex.Matches(code, @"\b" + member + @"\s*\.\s*(?<add>Add|AddRange)\s*\("))
            {
                string argument = Enclosed(code, add.Index + add.Length - 1, '(', ')');
                items.AddRange(add.Groups["add"].Value == "Add" ? new[] { argument } : Elements(argument, code, seen));
            }
            foreach (Match at in Regex.Matches(code, @"\b" + member + @"\s*\[[^\]]*\]\s*=(?!=)"))
                items.Add(Statement(code, at.Index + at.Length));
            return items;
        }

        /// <summary>The code of every file of the class declared in this one (its partial parts).</summary>
        private static string ClassCode(Dictionary<string, string> code, string file)
        {
            string name = Regex.Match(file, @"\bclass\s+(\w+)").Groups[1].Value;
            var declared = new Regex(@"\bpartial\s+class\s+" + name + @"\b");
            return declared.IsMatch(file) ? string.Join("\n", code.Values.Where(c => declared.IsMatch(c))) : file;
        }

        /// <summary>The string literals of an expression run together, \u0001 where anything else stands.</summary>
        private static string Literal(string expression)
        {
            var text = new StringBuilder();
            foreach (Match literal in Regex.Matches(expression, @"\$?@?""((?:[^""\\]|\\.|"""")*)""|[^""]+?(?=\$?@?""|$)", RegexOptions.Singleline))
                text.Append(literal.Value.TrimStart('$', '@').StartsWith("\"")
                    ? Regex.Replace(literal.Groups[1].Value, @"\{[^{}]*\}", literal.Value.StartsWith("$") ? "\u0001" : "$0")
                    : Regex.IsMatch(literal.Value, @"^[\s+()]*$") ? "" : "\u0001");
            return text.ToString();
        }

        /// <summary>The expression from here to the end of its statement.</summary>
        private static string Statement(string code, int start)
        {
            int end = start;
            for (int depth = 0; end < code.Length && !(depth == 0 && (code[end] == ';' || code[end] == ')' || code[end] == '}')); end = Skip(code, end) + 1)
                depth += "([{".IndexOf(code[end]) >= 0 ? 1 : ")]}".IndexOf(code[end]) >= 0 ? -1 : 0;
            return code.Substring(start, end - start);
        }

        /// <summary>The text between the bracket at this place and the one that closes it.</summary>
        private static string Enclosed(string code, int open, char opening, char closing)
        {
            int depth = 0;
            for (int at = open; at < code.Length; at = Skip(code, at) + 1)
            {
                if (code[at] == opening)
                    depth++;
                else if (code[at] == closing && --depth == 0)
                    return code.Substring(open + 1, at - open - 1);
            }
            return code.Substring(open + 1);
        }

        /// <summary>The parts of a list at its top level, split at its commas.</summary>
        private static List<string> Split(string list)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            for (int at = 0; at < list.Length; at = Skip(list, at) + 1)
            {
                depth += "([{".IndexOf(list[at]) >= 0 ? 1 : ")]}".IndexOf(list[at]) >= 0 ? -1 : 0;
                if (depth == 0 && list[at] == ',')
                {
                    parts.Add(list.Substring(start, at - start));
                    start = at + 1;
                }
            }
            parts.Add(list.Substring(start));
            return parts.Where(p => p.Trim().Length > 0).ToList();
        }

        private static int TopLevel(string expression, char wanted)
        {
            int depth = 0;
            for (int at = 0; at < expression.Length; at = Skip(expression, at) + 1)
            {
                if (expression[at] == wanted && depth == 0)
                    return at;
                depth += "([".IndexOf(expression[at]) >= 0 ? 1 : ")]".IndexOf(expression[at]) >= 0 ? -1 : 0;
            }
            return -1;
        }

        /// <summary>The last character of the string or character literal that starts here (else this one).</summary>
        private static int Skip(string code, int at)
        {
            if (code[at] == '\'')
                return code.IndexOf('\'', at + (code[at + 1] == '\\' ? 3 : 2));
            if (code[at] != '"')
                return at;
            bool verbatim = at > 0 && code[at - 1] == '@' || at > 1 && code[at - 2] == '@';
            for (int end = at + 1; end < code.Length; end++)
            {
                if (!verbatim && code[end] == '\\')
                    end++;
                else if (code[end] == '"' && !(verbatim && end + 1 < code.Length && code[end + 1] == '"'))
                    return end;
                else if (code[end] == '"')
                    end++;
            }
            return code.Length - 1;
        }

        private static string WithoutComments(string code)
        {
            var kept = new StringBuilder();
            for (int at = 0; at < code.Length; at++)
            {
                if (code[at] == '/' && at + 1 < code.Length && (code[at + 1] == '/' || code[at + 1] == '*'))
                {
                    int end = code[at + 1] == '/' ? code.IndexOf('\n', at) : code.IndexOf("*/", at + 2) + 1;
                    end = end <= 0 ? code.Length - 1 : end;
                    kept.Append('\n', code.Substring(at, end - at).Count(c => c == '\n') + (code[at + 1] == '/' && end < code.Length && code[end] == '\n' ? 1 : 0));
                    at = end;
                    continue;
                }
                int last = Skip(code, at);
                kept.Append(code, at, last - at + 1);
                at = last;
            }
            return kept.ToString();
        }
    }
}
