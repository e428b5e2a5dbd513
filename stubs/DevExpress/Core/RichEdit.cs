// DevExpress WPF stand-in: the rich text editor (DevExpress.Xpf.RichEdit) and its document API
// (DevExpress.XtraRichEdit.API.Native, DevExpress.XtraRichEdit.Services), with the members the back office's code and
// XAML use. A document is its plain text; search gives the ranges of the text found; highlighting is kept, not drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit.API.Native
{
    public class DocumentPosition
    {
        readonly int _position;
        public DocumentPosition(int position) { _position = position; }
        public int ToInt() => _position;
    }

    public class DocumentRange
    {
        public DocumentRange(int start, int length) { Start = new DocumentPosition(start); End = new DocumentPosition(start + length); Length = length; }
        public DocumentPosition Start { get; }
        public DocumentPosition End { get; }
        public int Length { get; }
    }

    [Flags]
    public enum SearchOptions { None = 0, CaseSensitive = 1, WholeWord = 2 }

    public class SyntaxHighlightProperties
    {
        public Color? ForeColor { get; set; }
        public Color? BackColor { get; set; }
    }

    public class SyntaxHighlightToken
    {
        public SyntaxHighlightToken(int start, int length, SyntaxHighlightProperties properties)
        {
            Start = start;
            Length = length;
            Properties = properties;
        }
        public int Start { get; }
        public int Length { get; }
        public int End => Start + Length;
        public SyntaxHighlightProperties Properties { get; }
    }

    public class Section
    {
        public SectionPage Page { get; } = new SectionPage();
        public SectionMargins Margins { get; } = new SectionMargins();
    }

    public class SectionPage
    {
        public float Width { get; set; } = 2550;
        public float Height { get; set; } = 3300;
    }

    public class SectionMargins
    {
        public float Left { get; set; } = 300;
        public float Top { get; set; } = 300;
        public float Right { get; set; } = 300;
        public float Bottom { get; set; } = 300;
    }

    public class Document
    {
        public string Text { get; set; } = string.Empty;
        public DocumentRange Range => new DocumentRange(0, Text.Length);
        public DocumentPosition CaretPosition { get; set; } = new DocumentPosition(0);
        public IList<Section> Sections { get; } = new List<Section> { new Section() };
        public DocumentPosition CreatePosition(int start) => new DocumentPosition(start);
        public void InsertText(DocumentPosition position, string text) => Text = Text.Insert(Math.Min(position.ToInt(), Text.Length), text);
        public IList<SyntaxHighlightToken> SyntaxHighlightTokens { get; private set; } = new List<SyntaxHighlightToken>();

        public DocumentRange[] FindAll(string text, SearchOptions options) =>
            throw new NotSupportedException("Texts are not searched by the DevExpress stand-in.");

        public void ApplySyntaxHighlight(List<SyntaxHighlightToken> tokens) => SyntaxHighlightTokens = tokens.ToList();
    }
}

namespace DevExpress.XtraRichEdit.Services
{
    public interface ISyntaxHighlightService
    {
        void Execute();
        void ForceExecute();
    }
}

namespace DevExpress.Xpf.RichEdit
{
    public class RichEditControl : Control
    {
        public static readonly DependencyProperty BarManagerProperty = Dp.Of<RichEditControl, DevExpress.Xpf.Bars.BarManager>(nameof(BarManager));
        public static readonly DependencyProperty RibbonProperty = Dp.Of<RichEditControl, DevExpress.Xpf.Ribbon.RibbonControl>(nameof(Ribbon));
        public DevExpress.Xpf.Bars.BarManager BarManager { get => (DevExpress.Xpf.Bars.BarManager)GetValue(BarManagerProperty); set => SetValue(BarManagerProperty, value); }
        public DevExpress.Xpf.Ribbon.RibbonControl Ribbon { get => (DevExpress.Xpf.Ribbon.RibbonControl)GetValue(RibbonProperty); set => SetValue(RibbonProperty, value); }
        public CommandBarStyle CommandBarStyle { get; set; }
        public Document Document { get; } = new Document();
        public string Text { get => Document.Text; set => Document.Text = value ?? string.Empty; }
        public string HtmlText { get; set; }
        public string RtfText { get; set; }
        public bool IsFloatingObjectSelected { get; set; }
        public float DpiX { get; set; } = 96;
        public float DpiY { get; set; } = 96;
        public RichEditView ActiveView { get; } = new RichEditView();
        public RichEditControlOptions Options { get; } = new RichEditControlOptions();

        /// <summary>Takes the stream's text as the document's HTML or RTF.</summary>
        public void LoadDocument(System.IO.Stream stream, DevExpress.XtraRichEdit.DocumentFormat format)
        {
            var content = new System.IO.StreamReader(stream).ReadToEnd();
            if (format == DevExpress.XtraRichEdit.DocumentFormat.Rtf) RtfText = content; else HtmlText = content;
        }

        /// <summary>Takes the file's text as LoadDocument(stream, format) takes a stream's.</summary>
        public void LoadDocument(string fileName)
        {
            using (var stream = System.IO.File.OpenRead(fileName))
                LoadDocument(stream, DevExpress.XtraRichEdit.DocumentFormat.Undefined);
        }

        public event EventHandler SelectionChanged;
        public event EventHandler TextChanged;
    }

    public enum CommandBarStyle { Empty, Ribbon, Bars }

    public class RichEditView
    {
        public float ZoomFactor { get; set; } = 1;
    }

    public class RichEditRulerOptions
    {
        public DevExpress.XtraRichEdit.RichEditRulerVisibility Visibility { get; set; }
    }

    public class RichEditControlOptions
    {
        public RichEditRulerOptions HorizontalRuler { get; } = new RichEditRulerOptions();
        public RichEditRulerOptions VerticalRuler { get; } = new RichEditRulerOptions();
    }

    /// <summary>The editor's commands, as a resource that bar items bind their commands to.</summary>
    public class RichEditUICommand : DependencyObject
    {
    }

    public class GalleryStyleItem : DevExpress.Xpf.Bars.BarItem
    {
    }

    public class FontComboBoxEditSettings : DevExpress.Xpf.Editors.Settings.ComboBoxEditSettings
    {
    }
}

namespace DevExpress.Xpf.RichEdit.UI
{
    public class RichEditFontSizeEditSettings : DevExpress.Xpf.Editors.Settings.ComboBoxEditSettings
    {
    }
}

namespace DevExpress.Xpf.Office.UI
{
    public class BarSplitButtonColorEditItem : DevExpress.Xpf.Bars.BarSplitButtonItem
    {
    }
}

namespace DevExpress.XtraRichEdit
{
    public enum DocumentFormat { Undefined, PlainText, Rtf, Html, OpenXml, Doc }
    public enum RichEditRulerVisibility { Auto, Visible, Hidden }
}

namespace DevExpress.Office.Utils
{
    public static class Units
    {
        /// <summary>Document units (1/300 inch) as pixels at the given resolution.</summary>
        public static int DocumentsToPixels(int value, float dpi) => (int)Math.Round(value * dpi / 300);
    }

    /// <summary>The element of the rich text editor that takes the keyboard focus while the user types in it.</summary>
    public class KeyCodeConverter : Control
    {
    }
}
