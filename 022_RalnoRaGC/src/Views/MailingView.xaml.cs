/*
 * Dialog for choosing a message layout, recipient columns and, for non-email mailings, report
 * attachments before a send. The constructor keeps only layouts of the requested type, adds a
 * free-text entry for Email, picks a starting layout and shows only the controls that suit the
 * type. Setting CurrentLayout loads stored content on demand and mirrors the layout into the bound
 * LayoutText. The send button validates and sets DialogResult, and the ShowDialog overload with
 * out parameters then hands the selections back, building content for the free-text entry from
 * LayoutText.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Editors;
using System.Collections.ObjectModel;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.HtmlEngine;
using EditorHTML = RalnoRa.GC.HtmlEngine.EditorHTML;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Views
{
    public partial class MailingView : INotifyPropertyChanged
    {
        /// <summary>
        /// Layouts of the dialog's type offered for selection; for Email the first item is the
        /// free-text entry with an empty Guid.
        /// </summary>
        private ObservableCollection<Layout> _layouts;
        private ObservableCollection<Layout> _selectedReports;
        private ObservableCollection<Layout> _allReports;
        private ObservableCollection<Column> _allColumns;
        private ObservableCollection<Column> _selectedColumns;
        private Layout _currentLayout;
        /// <summary>
        /// Count shown in the send confirmation message; it is set from outside through ListCount.
        /// </summary>
        private int _modelListCount;
        /// <summary>
        /// Type passed to the constructor; it also chooses the channel wording in the send
        /// confirmation.
        /// </summary>
        private LayoutTypes _layoutType;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<Layout> LayoutList
        {
            get { return _layouts; }
        }

        public Layout CurrentLayout
        {
            get { return _currentLayout; }
            // An empty Guid marks the free-text entry, which has no stored content; a stored
            // layout whose Content is still null is filled through LayoutProvider, which receives
            // the backing field by ref. The text box stays editable only for the free-text entry.
            set
            {
                _currentLayout = value;

                if (_currentLayout != null)
                {
                    if (_currentLayout.Guid != Guid.Empty && _currentLayout.Content == null)
                    {
                        var layoutDataProvider = new LayoutProvider();
                        layoutDataProvider.FillContent(ref _currentLayout);
                    }

                    LayoutText = _currentLayout.ToString();
                    txtLayoutText.IsEnabled = _currentLayout.Guid == Guid.Empty;
                }
                else
                {
                    LayoutText = string.Empty;
                }

                // LayoutText is a plain auto-property, so its change is announced here for the
                // bound editor; this also runs for null, which clears the text.
                RaisePropertyChanged("LayoutText");


            }
        }

        public ObservableCollection<Layout> SelectedReports
        {
            get { return _selectedReports; }
            set
            {
                _selectedReports = value;

            }
        }

        public ObservableCollection<Layout> AllReports
        {
            get { return _allReports; }
            set
            {
                _allReports = value;

            }
        }

        public ObservableCollection<Column> SelectedColumns
        {
            get { return _selectedColumns; }
            set
            {
                _selectedColumns = value;

            }
        }

        public ObservableCollection<Column> AllColumns
        {
            get { return _allColumns; }
            set
            {
                _allColumns = value;
            }
        }

        public int ListCount
        {
            get { return _modelListCount; }
            set { _modelListCount = value; }
        }

        public string LayoutText { get; set; }

        public string ColumnCaption { get; set; }

        public string LayoutCaption { get; set; }

        public string FileAttachmentCaption { get; set; }

        public string PreviewCaption { get; set; }

        public bool IgnoreRepeated { get; set; }

        /// <summary>
        /// Shown and editable only for non-email mailings; returned from ShowDialog as delayTime.
        /// </summary>
        int _delayTime = 5;
        public int DelayTime
        {
            get { return _delayTime; }
            set { _delayTime = value; }
        }

        DateTime _startDate = DateTime.Now;
        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        /// <summary>
        /// Filled only in Email mode, with the values 48 down to 1.
        /// </summary>
        private List<int> _ttlList = new List<int>();
        public List<int> TTL
        {
            get { return _ttlList; }
        }

        public int SelectedTTL { get; set; }

        public MailingView(Type entityType, ObservableCollection<Layout> layouts, ObservableCollection<Column> columns, LayoutTypes layoutType)
        {
            var window = new DXToolWindow(this, new DXToolWindowStyle());
            
            InitializeComponent();

            _layoutType = layoutType;
            _allColumns = columns;
            _selectedColumns = new ObservableCollection<Column>();

            // Only layouts of the requested type are offered here; the full list is scanned again
            // below for Report layouts to offer as attachments.
            _layouts = new ObservableCollection<Layout>(layouts.Where(x => x.LayoutType == layoutType));
            if (layoutType == LayoutTypes.Email)
            {
                // The inserted entry has an empty Guid, which elsewhere means its content comes
                // from the text box instead of storage.
                _layouts.Insert(0, new Layout(layoutType)
                {
                    Name = Language.Translate(33173),
                    Guid = Guid.Empty,
                    EntityType = entityType,
                    ContentType = LayoutProjectType.Generic
                });
            }



            // Starting choice: the layout flagged IsDefault, else index 1 when there is more than
            // one entry, else index 0. For Email with the free-text entry plus two stored layouts
            // and no default, index 1 selects the first stored layout rather than the free-text
            // entry.
            CurrentLayout = _layouts.FirstOrDefault(x => x.IsDefault);

            if (CurrentLayout == null)
            {
                if (_layouts.Count > 1)
                {
                    CurrentLayout = _layouts[1];
                }
                else
                {
                    CurrentLayout = _layouts[0];
                }
            }

            _allReports = new ObservableCollection<Layout>(layouts.Where(x => x.LayoutType == LayoutTypes.Report));

            if (layoutType == LayoutTypes.Email)
            {
                ColumnCaption = Language.Translate(31454);
                LayoutCaption = Language.Translate(14457);
                PreviewCaption = Language.Translate(2101);
               
                // The Title set in XAML is used as a format string, with its placeholder filled by
                // the layout type name.
                Title = string.Format(Title, layoutType.ToString());
                // The captions are auto-properties without change notification, so setting them
                // before DataContext lets the first binding pass pick them up.
                DataContext = this;

                new DXToolWindow(this, new DXToolWindowStyle
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/phone_send.png",
                    IconPathType = UriKind.Absolute,
                    CloseButton = true
                });

                // Email mode: no attachments or delay time, but the preview group, the TTL picker
                // and the ignore-repeated option are shown.
                attachmentFileGroup.Visibility = Visibility.Collapsed;
                previewGroup.Visibility = Visibility.Visible;

                uiTTL.Visibility = Visibility.Visible;
                labelTTL.Visibility = Visibility.Visible;

                labelDelayTime.Visibility = Visibility.Collapsed;
                uiDelayTime.Visibility = Visibility.Collapsed;
                chkIgnoreRepeated.Visibility = Visibility.Visible;
                // Fills TTL with 48, 47, ..., 1 and preselects 48, the first entry.
                for (int i = 48; i >= 1; i--)
                {
                    _ttlList.Add(i);
                }
                SelectedTTL = 48;
            }
            else
            {
                

                LayoutCaption = Language.Translate(31088);
                ColumnCaption = Language.Translate(38052);
                FileAttachmentCaption = Language.Translate(20109);
                Title = string.Format(Title, layoutType.ToString());
                DataContext = this;

                new DXToolWindow(this, new DXToolWindowStyle
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/mail-arrow_right.png",
                    IconPathType = UriKind.Absolute,
                    CloseButton = true
                });

                // Other modes: attachments and delay time are shown, while the email-only preview,
                // TTL and ignore-repeated controls are hidden.
                attachmentFileGroup.Visibility = Visibility.Visible;
                previewGroup.Visibility = Visibility.Collapsed;
                uiTTL.Visibility = Visibility.Collapsed;
                labelTTL.Visibility = Visibility.Collapsed;
                labelDelayTime.Visibility = Visibility.Visible;
                uiDelayTime.Visibility = Visibility.Visible;
                chkIgnoreRepeated.Visibility = Visibility.Collapsed;
            }


        }


        /// <summary>
        /// Opens the HTML designer on a clone, so the dialog's layout stays unchanged unless the
        /// edit is saved. For the free-text entry the clone first gets a TextLayout built from the
        /// text box, since it has no stored content.
        /// </summary>
        private void OnButtonEditLayoutClicked(object sender, RoutedEventArgs e)
        {
            if (_currentLayout != null)
            {
                Layout currentLayout = _currentLayout.Clone();
                if (currentLayout.Guid == Guid.Empty)
                {
                    TextLayout layout = new TextLayout();
                    layout.Content = txtLayoutText.Text.FromString();
                    currentLayout.Content = layout.ToStream();
                }

                EditorHTML.SaveTypes saveType;
                if (Engine.Design(currentLayout, null, null, true, out saveType, true))
                {
                    // Any save-as outcome adopts the edited copy; going through the CurrentLayout
                    // setter refreshes LayoutText and the text box state.
                    if (saveType == EditorHTML.SaveTypes.SavedAs || saveType == EditorHTML.SaveTypes.SavedWithThisName || saveType == EditorHTML.SaveTypes.SaveAsDialogResultOK)
                    {
                        CurrentLayout = currentLayout;
                    }
                    else if (saveType == EditorHTML.SaveTypes.Save)
                    {
                        //if we save on the same layout we must be carefull about updating...
                        LayoutPresenter layoutUpdate = new LayoutPresenter();

                        // Saving over the same layout stamps LastChange and persists through
                        // LayoutPresenter; the copy is adopted only when Save reports success, and
                        // any other save outcome keeps the previous layout.
                        currentLayout.LastChange = DateTime.Now;

                        if (layoutUpdate.Save(currentLayout, false))
                            CurrentLayout = currentLayout;
                    }
                }


            }
        }

        private void OnButtonCancelClicked(object sender, RoutedEventArgs e)
        {
            // Closing with false makes the out-parameter ShowDialog return false.
            DialogResult = false;
        }

        private void OnSendMessageButtonClicked(object sender, RoutedEventArgs e)
        {
            // Checks run in order: a layout, at least one recipient column, then non-empty layout
            // text. The first failure shows its warning and leaves the dialog open.
            if (_currentLayout == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41404), Language.Translate(41405));
                return;
            }

            if (_selectedColumns == null || _selectedColumns.Count <= 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41404), Language.Translate(41406));
                return;
            }

            if (string.IsNullOrEmpty(LayoutText))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41404), Language.Translate(41407));
                return;
            }

            // The confirmation text gets the ListCount value and a channel word chosen by whether
            // the layout type is Email.
            string message =
                string.Format(Language.Translate(41408), _modelListCount, _layoutType == LayoutTypes.Email ? Language.Translate(41409) : Language.Translate(41410));


            // No is the default button, so accepting the default answer cancels the send.
            if (MessageDispatcher.Show(message, Language.Translate(41404), MessageButton.YesNo, MessageImage.Warning, MessageResult.No) ==
                MessageResult.No)
                return;

            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }

        /// <summary>
        /// Blocks until the window closes, treating a null dialog result as false, then copies out
        /// the selections whether or not the user confirmed. The column list is a copy,
        /// attachmentLayouts is null when no attachment selection was ever made, and the free-text
        /// entry first receives its content from LayoutText.
        /// </summary>
        public bool ShowDialog(out List<Column> selectedColumns, out Layout selectedLayout, out List<Layout> attachmentLayouts, out int delayTime, out DateTime startDate)
        {
            var windowResult = ShowDialog().GetValueOrDefault();

            selectedColumns = _selectedColumns.ToList();

            if (_currentLayout.Guid == Guid.Empty)
                FillSelectedLayoutContent();

            selectedLayout = _currentLayout;
            delayTime = _delayTime;
            startDate = _startDate;

            if (_selectedReports != null)
            {
                attachmentLayouts = _selectedReports.ToList();
            }
            else
                attachmentLayouts = null;

            return windowResult;
        }

        /// <summary>
        /// Wraps LayoutText in a TextLayout with an empty subject and stores its serialized stream
        /// as the selected layout's content, replacing any content set by the edit button.
        /// </summary>
        private void FillSelectedLayoutContent()
        {
            var layout = new TextLayout();
            layout.Subject = string.Empty;

            var content = LayoutText;

            var memoryStream = new System.IO.MemoryStream();
            var writer = new System.IO.StreamWriter(memoryStream);
            writer.Write(content);

            memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
            writer.Flush();

            layout.Content = memoryStream;

            _currentLayout.Content = layout.ToStream();
        }

        /// <summary>
        /// Each change replaces the collection with a fresh snapshot of the selected items rather
        /// than updating it in place.
        /// </summary>
        private void ListBoxEditEmails_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            SelectedColumns =
                new ObservableCollection<Column>(ListBoxEditEmails.SelectedItems.Cast<Column>());
        }


        /// <summary>
        /// Same snapshot approach for attachments; the result is returned as attachmentLayouts.
        /// </summary>
        private void ListBoxEditAttachments_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            SelectedReports =
                new ObservableCollection<Layout>(ListBoxEditAttachments.SelectedItems.Cast<Layout>());
        }

        /// <summary>
        /// Called from the CurrentLayout setter for LayoutText.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
