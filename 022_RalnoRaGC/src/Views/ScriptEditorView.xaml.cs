/*
 * Hosts an AvalonEdit C# editor for one script taken from a view model, with the script's stored
 * base blocks locked as read-only text and brace folding turned on. The constructor and
 * ResetEditor both load ScriptData into the editor and rebuild the read-only provider from
 * BaseBlocks. A class-name change raised by the view model runs the same reset. Saving copies the
 * provider's segment offsets back into BaseBlocks before storing the text, so the saved blocks
 * match the segments as they stand in the edited document.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.GC.Core;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using AvalonEdit.Sample;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using RalnoRa.GC.Core.Model;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ScriptEditorView.xaml
    /// </summary>
    public partial class ScriptEditorView 
    {
        /// <summary>
        /// Holds the read-only ranges over editor.Document; it is rebuilt on every reset and read
        /// back on save.
        /// </summary>
        private TextSegmentReadOnlySectionProvider<TextSegment> readOnlyRegion;
        private FoldingManager foldingManager;
        private BraceFoldingStrategy foldingStrategy;
        private RalnoRa.GC.Core.ScriptEditorViewModel viewModel;
        private RalnoRa.Business.LiveScriptManager scriptManager;
        private Type _interfaceType;
        private Type _entityType;

        /// <summary>
        /// Gets the id of the script you have opening in the editor.
        /// </summary>
        public Guid CurrentScriptId
        {
            // Returns Guid.Empty when there is no view model or no current script, so callers can
            // test for an open script by comparing against Guid.Empty.
            get
            {
                if (viewModel != null && viewModel.CurrentScript != null)
                    return viewModel.CurrentScript.Id;

                return Guid.Empty;
            }
        }

        public String ClassName
        {
            get
            {
                return viewModel.ClassName;
            }
            set
            {
                viewModel.ClassName = value;
            }
        }

        /// <summary>
        /// Opens the editor for plain IEntityScript/Script scripts with no script id.
        /// </summary>
        public ScriptEditorView(): this(typeof(IEntityScript), typeof(Script)) { }

        /// <summary>
        /// The view model receives the script id as given, including null.
        /// </summary>
        public ScriptEditorView(Type interfaceType, Type entityType, string scriptId = null)
        {
            InitializeComponent();

            _interfaceType = interfaceType;
            _entityType = entityType;

            viewModel = new ScriptEditorViewModel(scriptId, interfaceType, entityType);
            viewModel.OnClassNameChange += new EventHandler<EventArgs>(OnClassNameChanged);
            this.DataContext = viewModel;

            string scriptContents = viewModel.CurrentScript.ScriptData;

            var highlightingDef = new HighlightingDefinitionTypeConverter();
            // The highlighting definition is looked up by the name "C#" through the converter.
            editor.SyntaxHighlighting = (ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition)highlightingDef.ConvertFrom("C#");
            editor.Text = scriptContents;

            // Built after the text is loaded, because each block's offsets index into that text;
            // for example StartOffset 0 and Length 120 lock the first 120 characters.
            readOnlyRegion = new TextSegmentReadOnlySectionProvider<TextSegment>(editor.Document);
            foreach (ReadOnlyBlock readOnlyBlock in viewModel.CurrentScript.BaseBlocks)
            {
                readOnlyRegion.Segments.Add(new TextSegment { StartOffset = readOnlyBlock.StartOffset, Length = readOnlyBlock.Length } );
            }

            // With this provider assigned, AvalonEdit refuses edits that fall inside any of the
            // segments.
            editor.TextArea.ReadOnlySectionProvider = readOnlyRegion;
            editor.Options.InheritWordWrapIndentation = false;

            editor.Options.ConvertTabsToSpaces = false;
            // Folding is installed once on this text area; the folds are recomputed explicitly
            // here, on key release and on reset.
            foldingManager = FoldingManager.Install(editor.TextArea);
            foldingStrategy = new BraceFoldingStrategy();
            foldingStrategy.UpdateFoldings(foldingManager, editor.Document);
        }

        /// <summary>
        /// A class-name change discards the edits and reloads the script from the view model.
        /// </summary>
        void OnClassNameChanged(object sender, System.EventArgs e)
        {
            ResetEditor();
        }

        private void buttonSaveClick(object sender, RoutedEventArgs e)
        {
            if (readOnlyRegion != null)
            {
                // Cleared first so the blocks are replaced rather than appended to the old list.
                viewModel.CurrentScript.BaseBlocks.Clear();
                foreach (TextSegment textSegment in readOnlyRegion.Segments)
                {
                    viewModel.CurrentScript.BaseBlocks.Add(new ReadOnlyBlock { StartOffset = textSegment.StartOffset, Length = textSegment.Length });
                }
            }
            // The text is stored only after the blocks are copied, and both are in place before
            // Save is called.
            viewModel.CurrentScript.ScriptData = editor.Text;
            viewModel.Save();
            // The window closes right after saving.
            this.Close();
        }

        private void buttonTestClick(object sender, RoutedEventArgs e)
        {
            // Tests the text currently in the editor, which may differ from the saved ScriptData.
            viewModel.Test(editor.Text);
        }

        private void buttonResetClick(object sender, RoutedEventArgs e)
        {
            ResetEditor();
        }

        private void editor_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Recomputes the folds after each key release so they follow typing.
            if (foldingStrategy != null)
                foldingStrategy.UpdateFoldings(foldingManager, editor.Document);
        }

        private void ResetEditor()
        {
            // The view model resets its script first; the editor then reloads that script's text
            // and read-only blocks.
            viewModel.Reset();
            string scriptContents = viewModel.CurrentScript.ScriptData;

            editor.Text = scriptContents;

            // A new provider replaces the old one, so segments from before the reset no longer
            // apply.
            readOnlyRegion = new TextSegmentReadOnlySectionProvider<TextSegment>(editor.Document);
            foreach (ReadOnlyBlock readOnlyBlock in viewModel.CurrentScript.BaseBlocks)
            {
                readOnlyRegion.Segments.Add(new TextSegment { StartOffset = readOnlyBlock.StartOffset, Length = readOnlyBlock.Length });
            }

            editor.TextArea.ReadOnlySectionProvider = readOnlyRegion;

            if (foldingStrategy != null)
                foldingStrategy.UpdateFoldings(foldingManager, editor.Document);
        }
    }
}
