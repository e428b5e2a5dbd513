/*
 * Finds matching brace pairs in a text and turns each pair that spans more than one line into a
 * fold region for an AvalonEdit FoldingManager. UpdateFoldings is the entry point: it builds the
 * folds with CreateNewFoldings and passes them to the manager, which replaces its current folds
 * with them. The two brace characters come from the properties and are read once at the start of
 * each scan.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;

namespace AvalonEdit.Sample
{
    public class BraceFoldingStrategy
    {
        public char OpeningBrace { get; set; }
        public char ClosingBrace { get; set; }

        public BraceFoldingStrategy()
        {
            this.OpeningBrace = '{';
            this.ClosingBrace = '}';
        }

        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            int firstErrorOffset;
            IEnumerable<NewFolding> newFoldings = CreateNewFoldings(document, out firstErrorOffset);
            manager.UpdateFoldings(newFoldings, firstErrorOffset);
        }

        public IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset)
        {
            // The value -1 reports no error offset to the manager, so unbalanced braces are never
            // reported from here.
            firstErrorOffset = -1;
            return CreateNewFoldings(document);
        }

        public IEnumerable<NewFolding> CreateNewFoldings(ITextSource document)
        {
            List<NewFolding> newFoldings = new List<NewFolding>();

            // Holds the offsets of opening braces that are still unmatched. A closing brace pairs
            // with the most recent one, so nested blocks pair inner first: in "{ { } }" the second
            // brace is popped before the first.
            Stack<int> startOffsets = new Stack<int>();
            // Holds the offset just after the latest line break. An opening brace before this
            // offset lies on an earlier line than the current character.
            int lastNewLineOffset = 0;
            char openingBrace = this.OpeningBrace;
            char closingBrace = this.ClosingBrace;
            for (int i = 0; i < document.TextLength; i++)
            {
                char c = document.GetCharAt(i);
                if (c == openingBrace)
                {
                    startOffsets.Push(i);
                }
                else if (c == closingBrace && startOffsets.Count > 0)
                {
                    // A closing brace with no pending opening brace is ignored. Opening braces
                    // still on the stack when the text ends produce no fold.
                    int startOffset = startOffsets.Pop();
                    // don't fold if opening and closing brace are on the same line
                    if (startOffset < lastNewLineOffset)
                    {
                        // The end offset is i + 1 so that the fold includes the closing brace
                        // itself.
                        newFoldings.Add(new NewFolding(startOffset, i + 1));
                    }
                }
                else if (c == '\n' || c == '\r')
                {
                    // For "\r\n" both characters update the offset, and the second one moves it
                    // one place further on.
                    lastNewLineOffset = i + 1;
                }
            }
            // Pairs are found in the order of their closing braces, inner before outer. They are
            // sorted by start offset because AvalonEdit's FoldingManager takes new foldings in
            // that order.
            newFoldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
            return newFoldings;
        }
    }
}
