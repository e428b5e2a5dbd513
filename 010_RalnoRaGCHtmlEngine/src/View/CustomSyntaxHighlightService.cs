/*
 * Colours template variables blue and everything else black in a rich-edit document. A regex finds
 * variable markers, but only markers whose leading name is a key of the supplied dictionary become
 * tokens. FindAll then marks every occurrence of each distinct marker text. The keyword tokens are
 * sorted by start, and default-coloured tokens are interleaved to fill the gaps. Execute rebuilds
 * the whole list on each call and hands it to the document.
 */
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit.Services;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using RalnoRa.Utils.Engines;

namespace RalnoRa.GC.HtmlEngine.View
{
    public class CustomSyntaxHighlightService : ISyntaxHighlightService
    {
        /// <summary>
        /// The document being highlighted; each pass re-reads its full text.
        /// </summary>
        readonly Document document;
        /// <summary>
        /// Only the keys are read here, as the set of recognised variable names.
        /// </summary>
        readonly Dictionary<string, TextVariable> _dicVariables;

        private SyntaxHighlightProperties defaultSettings = new SyntaxHighlightProperties { ForeColor = System.Drawing.Color.Black };
        private SyntaxHighlightProperties keywordSettings = new SyntaxHighlightProperties { ForeColor = System.Drawing.Color.Blue };

        public CustomSyntaxHighlightService(Document document, Dictionary<string, TextVariable> dicVariables)
        {
            this.document = document;
            _dicVariables = dicVariables;
        }

        List<SyntaxHighlightToken> ParseTokens()
        {
            try
            {
                List<SyntaxHighlightToken> tokens = new List<SyntaxHighlightToken>();
                DocumentRange[] ms = null;

                HashSet<string> _valuesAdded = new HashSet<string>();

                // Accepts either a bare marker like <<Name>> or <<Name .Format( args )>> with
                // exactly those spaces; the name part allows letters, digits, dots and backticks.
                var matches = Regex.Matches(document.Text, @"<<[a-zA-Z0-9.`]*>>|<<[a-zA-Z0-9.`]* \.Format\( ([^)]+) \)>>");
                if(matches != null && matches.Count > 0)
                {
                    foreach(Match match in matches)
                    {
                        // Takes the name up to the first space or closing brackets, so
                        // <<Order.Date .Format( d )>> is looked up as "Order.Date".
                        string variableName = Regex.Match(match.Value, @"^<<([a-zA-Z0-9.`]*)").Groups[1].Value;
                        // _valuesAdded ensures FindAll runs once per distinct marker text, because
                        // one FindAll already returns every occurrence of it.
                        if (!_valuesAdded.Contains(match.Value) && _dicVariables.ContainsKey(variableName))
                        {
                            ms = document.FindAll(match.Value, SearchOptions.CaseSensitive);
                            for (int i = 0; i < ms.Length; i++)
                            {
                                // Skips an occurrence lying wholly inside a token already added,
                                // so the same text is not covered twice.
                                if (!IsRangeInTokens(ms[i], tokens))
                                {
                                    tokens.Add(new SyntaxHighlightToken(ms[i].Start.ToInt(), ms[i].Length, keywordSettings));
                                }
                            }
                            _valuesAdded.Add(match.Value);
                        }
                    }
                }

                if(tokens != null && tokens.Count > 0) 
                { 
                    // The gap filling below assumes ascending starts.
                    tokens.Sort(new SyntaxHighlightTokenComparer());
                    AddPlainTextTokens(tokens);
                }

                return tokens;
            }
            catch (Exception EX)
            {
                Console.WriteLine(EX);
                return new List<SyntaxHighlightToken>();
            }
        }

        /// <summary>
        /// Fills in default-coloured tokens around the keywords. For a document of length 20 with
        /// keywords (3,5) and (10,4), it inserts (0,3) first, then (8,2) between them, and appends
        /// (14,6). The result is four tokens covering 0 to 20.
        /// </summary>
        void AddPlainTextTokens(List<SyntaxHighlightToken> tokens)
        {
            int count = tokens.Count;
            if (count == 0)
            {
                tokens.Add(new SyntaxHighlightToken(0, document.Range.End.ToInt(), defaultSettings));
                return;
            }

            tokens.Insert(0, new SyntaxHighlightToken(0, tokens[0].Start, defaultSettings));
            // After each insert the list alternates plain and keyword tokens, so the keyword
            // originally at i sits at i*2 once its gap is inserted.
            for (int i = 1; i < count; i++)
                tokens.Insert(i * 2, new SyntaxHighlightToken(tokens[i * 2 - 1].End, tokens[i * 2].Start - tokens[i * 2 - 1].End, defaultSettings));
            // The last keyword is now at count*2-1, and the trailing plain token runs from its end
            // to the document end.
            tokens.Add(new SyntaxHighlightToken(tokens[count * 2 - 1].End, document.Range.End.ToInt() - tokens[count * 2 - 1].End, defaultSettings));
        }

        bool IsRangeInTokens(DocumentRange range, List<SyntaxHighlightToken> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                if (range.Start.ToInt() >= tokens[i].Start && range.End.ToInt() <= tokens[i].End)
                    return true;
            }
            return false;
        }

        public void ForceExecute()
        {
            this.Execute();
        }

        public void Execute()
        {
            List<SyntaxHighlightToken> tokens = ParseTokens();
            document.ApplySyntaxHighlight(tokens);
        }

    }

    public class SyntaxHighlightTokenComparer : IComparer<SyntaxHighlightToken>
    {
        public int Compare(SyntaxHighlightToken x, SyntaxHighlightToken y)
        {
            // Orders tokens by ascending Start.
            return x.Start - y.Start;
        }
    }
}
