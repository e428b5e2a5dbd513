// Stand-in for AvalonEdit's text editor (ICSharpCode.AvalonEdit, not served): a plain WPF control that holds its text
// (its document) and selection and tells when the text changes, and the folding and highlighting types the back office names; it draws,
// folds and colours nothing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : Control
    {
        public TextEditor()
        {
            TextArea = new TextArea(Document);
        }

        public TextDocument Document { get; } = new TextDocument();

        public TextArea TextArea { get; }

        public IHighlightingDefinition SyntaxHighlighting { get; set; }

        /// <summary>Whether the line numbers are shown beside the text (nothing is drawn here).</summary>
        public bool ShowLineNumbers { get; set; }

        public TextEditorOptions Options { get; } = new TextEditorOptions();

        public string Text
        {
            get => Document.Text;
            set
            {
                Document.Text = value ?? string.Empty;
                OnTextChanged(EventArgs.Empty);
            }
        }

        public int SelectionStart { get; private set; }

        public int SelectionLength { get; private set; }

        /// <summary>Selects length characters of the text from start.</summary>
        public void Select(int start, int length)
        {
            SelectionStart = start;
            SelectionLength = length;
        }

        public event EventHandler TextChanged;

        protected virtual void OnTextChanged(EventArgs e) => TextChanged?.Invoke(this, e);
    }
}

namespace ICSharpCode.AvalonEdit
{
    /// <summary>The editor's options (kept).</summary>
    public class TextEditorOptions
    {
        public bool ConvertTabsToSpaces { get; set; }
        public bool InheritWordWrapIndentation { get; set; } = true;
    }
}

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>A range of the text.</summary>
    public class TextSegment
    {
        public int StartOffset { get; set; }
        public int Length { get; set; }
        public int EndOffset => StartOffset + Length;
    }

    /// <summary>Read access to a text.</summary>
    public interface ITextSource
    {
        string Text { get; }
        int TextLength { get; }
        char GetCharAt(int offset);
    }

    /// <summary>The editor's text.</summary>
    public class TextDocument : ITextSource
    {
        public string Text { get; set; } = string.Empty;
        public int TextLength => Text.Length;
        public char GetCharAt(int offset) => Text[offset];
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>The editing area of a text editor, over its document.</summary>
    public class TextArea : Control
    {
        public TextArea(TextDocument document)
        {
            Document = document;
        }

        public TextDocument Document { get; }

        /// <summary>The parts of the text that may not be edited (kept, not enforced).</summary>
        public IReadOnlySectionProvider ReadOnlySectionProvider { get; set; }
    }

    public interface IReadOnlySectionProvider
    {
    }

    /// <summary>Read-only sections given as segments of the document.</summary>
    public class TextSegmentReadOnlySectionProvider<T> : IReadOnlySectionProvider where T : TextSegment
    {
        public TextSegmentReadOnlySectionProvider(TextDocument document)
        {
        }

        public ICollection<T> Segments { get; } = new List<T>();
    }
}

namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>A range of the text that can be folded.</summary>
    public class NewFolding
    {
        public NewFolding(int start, int end)
        {
            StartOffset = start;
            EndOffset = end;
        }

        public int StartOffset { get; set; }
        public int EndOffset { get; set; }
    }

    /// <summary>The foldings of a text area (kept, not drawn).</summary>
    public class FoldingManager
    {
        private readonly List<NewFolding> _foldings = new List<NewFolding>();

        public static FoldingManager Install(TextArea textArea) => new FoldingManager();

        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            _foldings.Clear();
            _foldings.AddRange(newFoldings);
        }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>A syntax highlighting, by its name.</summary>
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    /// <summary>Gives the highlighting definition of a language name (as "C#").</summary>
    public class HighlightingDefinitionTypeConverter : TypeConverter
    {
        private class Definition : IHighlightingDefinition
        {
            public string Name { get; set; }
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
            value is string name ? new Definition { Name = name } : base.ConvertFrom(context, culture, value);
    }

    /// <summary>The registry of highlightings (one instance).</summary>
    public class HighlightingManager
    {
        public static HighlightingManager Instance { get; } = new HighlightingManager();
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    /// <summary>Reads a highlighting definition (.xshd): its name, from the root's name attribute.</summary>
    public static class HighlightingLoader
    {
        private class Definition : IHighlightingDefinition
        {
            public string Name { get; set; }
        }

        public static IHighlightingDefinition Load(System.Xml.XmlReader reader, HighlightingManager resolver)
        {
            reader.MoveToContent();
            return new Definition { Name = reader.GetAttribute("name") };
        }
    }
}
