/*
 * A modal window edits a subject and an HTML body through an embedded editor control and manages
 * named layouts for them. Layouts are stored through ConfigProvider and grouped by the type name
 * of the object passed in. The constructor loads the stored layouts sorted by name and replaces
 * the toolbar's first item with New, Save, a layouts drop-down and Delete. It then selects the
 * starting layout. _layout is the current layout that every handler reads and replaces. Each
 * drop-down item carries its layout's SecondId in Tag, and ApplyLayout uses that to find the
 * layout again. Show returns true only after Accept passes its checks; callers then read Subject
 * and Body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Bars;
using RalnoRa.Data;
using System.Windows.Media.Imaging;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using Newtonsoft.Json;
using RalnoRa.Framework;

namespace RalnoRa.GC.HtmlEngine.View
{
    /// <summary>
    /// Interaction logic for GenericHtmlEditorPopup.xaml
    /// </summary>
    public partial class GenericHtmlEditorPopup : DXWindow
    {
        public class HtmlLayouts
        {
            public Type ObjectType { get; set; }
            public List<HtmlLayout> Layouts { get; set; }
        }

        /// <summary>
        /// Id holds the grouping type name, and SecondId is the per-layout identity used for
        /// lookups and menu tags.
        /// </summary>
        public class HtmlLayout : IConfig
        {
            public HtmlLayout() { }
            public HtmlLayout(string id)
            {
                Id = id;
            }

            public Guid SecondId { get; set; }
            public string Name { get; set; }
            public string Subject { get; set; }
            public string Body { get; set; }

            public string Id { get; set; }
            public string SecondaryId => SecondId.ToString();

            public string Serialize()
            {
                if (this != null)
                {
                    return JsonConvert.SerializeObject(this);
                }
                return string.Empty;
            }
            /// <summary>
            /// Returns false when the string is not valid JSON or deserialises to null; otherwise
            /// it copies the parsed fields onto this instance.
            /// </summary>
            public bool Deserialize(string objectString)
            {
                HtmlLayout O;
                try
                {
                    O = JsonConvert.DeserializeObject<HtmlLayout>(objectString);
                }
                catch (Exception)
                {
                    return false;
                }

                if (O != null)
                {
                    Id = O.Id;
                    SecondId = O.SecondId;
                    Name = O.Name;
                    Subject = O.Subject;
                    Body = O.Body;
                    return true;
                }
                return false;
            }
        }

        private string _title;
        private HtmlLayout _layout;
        private PopupMenu _layoutsPopup = new PopupMenu();
        private BitmapImage _layoutApplyGlyph = new BitmapImage(new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/32x32/layout_apply.png"));
        private ConfigProvider _provider = new ConfigProvider();
        private HtmlLayouts _layouts = new HtmlLayouts();

        /// <summary>
        /// obj must not be null, because GetType is called on it. ObjectType must be set before
        /// LoadLayouts reads its name, and SetLayout runs last because it searches the loaded list
        /// and writes into the editor.
        /// </summary>
        public GenericHtmlEditorPopup(string title, object obj, DesingTypes desingType = DesingTypes.Email, HtmlLayout layout = null)
        {
            _title = title;
            _layouts.ObjectType = obj.GetType();
            InitializeComponent();
            this.htmlEditorControl.Initialize(obj, null, desingType);
            LoadLayouts();
            BuildMenuItems();
            SetLayout(layout);
        }

        public List<HtmlLayout> Layouts => _layouts.Layouts;
        public HtmlLayout Layout => _layout;
        public string Subject => this.htmlEditorControl.EmailSubject;
        public string Body => this.htmlEditorControl.HtmlText;

        public bool? Show()
        {
            return this.ShowDialog();
        }

        private void NewLayout(object sender, ItemClickEventArgs e)
        {
            // The new layout has a fresh Guid and no name and is not in the list yet, so Delete
            // ignores it and Save prompts for a name.
            _layout = new HtmlLayout(_layouts.ObjectType.Name) { SecondId = Guid.NewGuid() };
            UpdateLayoutInView(Language.Translate(LNGConst.EMPTY_LAYOUT));
        }

        private void SaveLayout(object sender, ItemClickEventArgs e)
        {
            // Saving requires both a subject and a body; the same checks guard Accept.
            if (string.IsNullOrEmpty(htmlEditorControl.EmailSubject))
            {
                RalnoRa.Framework.MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(LNGConst.EMAIL_HTML_EDITOR_TEMPLATE_NO_SUBJECT), RalnoRa.Utils.Localization.Language.Translate(LNGConst.ERROR));
                return;
            }
            if (string.IsNullOrEmpty(htmlEditorControl.HtmlText))
            {
                RalnoRa.Framework.MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(LNGConst.EMAIL_HTML_EDITOR_TEMPLATE_NO_TEXT), RalnoRa.Utils.Localization.Language.Translate(LNGConst.ERROR));
                return;
            }

            // An unnamed layout gets a small modal prompt. Row 0 holds the label and text box, and
            // the auto-height row 1 holds the buttons.
            if (string.IsNullOrEmpty(_layout.Name))
            {
                TextBox tb = new TextBox()
                {
                    Width = 200,
                    Margin = new Thickness(5,0,0,0)
                };

                var grid = new Grid() { Margin = new Thickness(10) };
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                var NameRequest = new DXWindow()
                {
                    Title = Language.Translate(LNGConst.SAVE_TEMPLATE),
                    Content = grid,
                    Width = 350,
                    Height = 150,
                    Icon = new BitmapImage(new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/16x16/filter-save.png", UriKind.RelativeOrAbsolute)),
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    WindowStyle = WindowStyle.ToolWindow,
                    Topmost = true
                };
                var panel = new StackPanel()
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                panel.Children.Add(new TextBlock()
                {
                    Text = Language.Translate(LNGConst.NAME),
                    VerticalAlignment = VerticalAlignment.Center
                });
                panel.Children.Add(tb);

                grid.Children.Add(panel);

                var bt = new Button()
                {
                    Content = Language.Translate(LNGConst.SAVE)
                };

                bt.Click += (x, i) =>
                {
                    // An empty name keeps the prompt open instead of closing it.
                    if (string.IsNullOrEmpty(tb.Text))
                    {
                        MessageBox.Show(Language.Translate(LNGConst.EMPTY_NAME_ERROR), Language.Translate(LNGConst.ERROR), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    NameRequest.DialogResult = true;
                    NameRequest.Close();
                };

                var cbt = new Button()
                {
                    Content = Language.Translate(LNGConst.CANCEL),
                    Margin = new Thickness(5, 0, 0, 0)
                };
                cbt.Click += (x, i) =>
                {
                    NameRequest.DialogResult = false;
                    NameRequest.Close();
                };

                var firstPanel = new StackPanel()
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Right
                };

                firstPanel.SetValue(Grid.RowProperty, 1);
                firstPanel.Children.Add(bt);
                firstPanel.Children.Add(cbt);

                grid.Children.Add(firstPanel);

                // Closing the prompt any other way than Save yields false, which leaves the name
                // empty so nothing below is saved.
                if (NameRequest.ShowDialog().GetValueOrDefault(false))
                {
                    _layout.Name = tb.Text;
                }
            }

            if (!string.IsNullOrEmpty(_layout.Name))
            {
                _layout.Subject = htmlEditorControl.EmailSubject;
                _layout.Body = htmlEditorControl.HtmlText;

                if (_provider.Save(_layout))
                {
                    // HtmlLayout does not override Equals, so this is a reference check. A layout
                    // chosen from the list is updated in place, while a new one is appended at the
                    // end without re-sorting.
                    if (!_layouts.Layouts.Contains(_layout))
                    {
                        _layouts.Layouts.Add(_layout);
                    }
                    // Rebuilds the drop-down so a new name or a rename appears in it.
                    RefreshLayoutsList();

                    UpdateLayoutInView(_layout.Name, _layout.Subject, _layout.Body);
                }
            }
        }

        private void ApplyLayout(object sender, ItemClickEventArgs e)
        {
            bool found = false;

            if (sender != null && sender is BarButtonItem)
            {
                BarButtonItem bbi = (BarButtonItem)sender;
                // Tag holds the SecondId set by RefreshLayoutsList.
                if (bbi.Tag != null && bbi.Tag is Guid)
                {
                    _layout = _layouts.Layouts.FirstOrDefault(x => x.SecondId == (Guid)bbi.Tag);
                    if (_layout != null)
                    {
                        UpdateLayoutInView(_layout.Name, _layout.Subject, _layout.Body);
                        found = true;
                    }
                }
            }

            // A sender that is not a tagged item, or a Guid no longer in the list, falls back to a
            // blank layout.
            if (!found)
            {
                NewLayout(null, null);
            }
        }

        private void DeleteLayout(object sender, ItemClickEventArgs e)
        {
            // Only stored layouts can be deleted; an unsaved new one is ignored. After a
            // successful delete, the editor resets to a blank layout.
            if (_layouts.Layouts.Contains(_layout))
            {
                if (_provider.Delete(_layout))
                {
                    _layouts.Layouts.Remove(_layout);
                    RefreshLayoutsList();
                    NewLayout(null, null);
                }
            }
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(htmlEditorControl.EmailSubject))
            {
                RalnoRa.Framework.MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(LNGConst.EMAIL_HTML_EDITOR_TEMPLATE_NO_SUBJECT), RalnoRa.Utils.Localization.Language.Translate(LNGConst.ERROR));
                return;
            }
            if (string.IsNullOrEmpty(htmlEditorControl.HtmlText))
            {
                RalnoRa.Framework.MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(LNGConst.EMAIL_HTML_EDITOR_TEMPLATE_NO_TEXT), RalnoRa.Utils.Localization.Language.Translate(LNGConst.ERROR));
                return;
            }
            // Setting DialogResult closes the dialog and makes Show return true.
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without a DialogResult makes Show return false.
            this.Close();
        }

        private void LoadLayouts()
        {
            _layouts.Layouts = _provider.GetAll<HtmlLayout>(_layouts.ObjectType.Name).OrderBy(x => x.Name).ToList();
            RefreshLayoutsList();
        }

        private void RefreshLayoutsList()
        {
            // Items are recreated rather than reused, so each one gets exactly one ItemClick
            // handler.
            _layoutsPopup.ItemLinks.Clear();
            foreach (HtmlLayout layout in _layouts.Layouts)
            {
                var layoutItem = new BarButtonItem
                {
                    Content = layout.Name,
                    Tag = layout.SecondId,
                    BarItemDisplayMode = BarItemDisplayMode.Content,
                    Glyph = _layoutApplyGlyph
                };
                layoutItem.ItemClick += ApplyLayout;
                _layoutsPopup.ItemLinks.Add(layoutItem);
            }
        }

        private void BuildMenuItems()
        {
            // hide save button
            htmlEditorControl.SaveGroup.IsVisible = false;

            // new button
            var newLayout = new BarButtonItem()
            {
                Content = Language.Translate(LNGConst.NEW),
                Glyph = new BitmapImage(new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/32x32/layout_add.png")),
            };
            newLayout.ItemClick += NewLayout;

            // save button
            var saveLayout = new BarButtonItem()
            {
                Content = Language.Translate(LNGConst.SAVE),
                Glyph = new BitmapImage(new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/32x32/layout_save.png")),
            };
            saveLayout.ItemClick += SaveLayout;

            // layouts buttons
            var layoutsButton = new BarSplitButtonItem()
            {
                Content = Language.Translate(LNGConst.LOAD_CLASSIFICATION),
                PopupControl = _layoutsPopup,
                Glyph = _layoutApplyGlyph,
                ActAsDropDown = true
            };
            // delete button
            var deleteLayout = new BarButtonItem()
            {
                Content = Language.Translate(LNGConst.DELETE),
                Glyph = new BitmapImage(new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/32x32/layout_delete.png")),
            };
            deleteLayout.ItemClick += DeleteLayout;

            // The toolbar must already have at least one link, or RemoveAt throws. The four new
            // buttons take positions 0 to 3 in the order shown.
            var toolbarItemLinks = htmlEditorControl.ribbonControl.ToolbarItemLinks;
            toolbarItemLinks.RemoveAt(0);
            toolbarItemLinks.Insert(0, newLayout);
            toolbarItemLinks.Insert(1, saveLayout);
            toolbarItemLinks.Insert(2, layoutsButton);
            toolbarItemLinks.Insert(3, deleteLayout);
        }

        private void SetLayout(HtmlLayout layout)
        {
            if (layout == null)
            {
                NewLayout(null, null);
            }
            else
            {
                // When the passed layout is stored, _layout becomes the stored instance, but the
                // editor shows the passed subject and body.
                _layout = _layouts.Layouts.FirstOrDefault(x => x.SecondId == layout.SecondId);
                var title = layout.Name;

                if (_layout == null)
                {
                    _layout = new HtmlLayout(_layouts.ObjectType.Name) { Subject = layout.Subject, Body = layout.Body };
                    // An unknown layout with an empty Guid becomes a new, unnamed copy. One with a
                    // Guid keeps that Guid and its name, so a later save keeps that identity
                    // without prompting when the name is set.
                    if (layout.SecondId.Equals(Guid.Empty))
                    {
                        _layout.SecondId = Guid.NewGuid();
                    }
                    else 
                    {
                        _layout.SecondId = layout.SecondId;
                        _layout.Name = layout.Name;
                    }
                    title = Language.Translate(LNGConst.EMPTY_LAYOUT);
                }

                UpdateLayoutInView(title, layout.Subject, layout.Body);
            }
        }

        private void UpdateLayoutInView(string title, string subject = null, string body = null)
        {
            // With a base title "Email" and a layout named "Offer", the window shows "Email:
            // Offer". A null subject or body clears that field in the editor.
            this.Title = _title + ": " + title;
            htmlEditorControl.EmailSubject = subject;
            htmlEditorControl.HtmlText = body;
        }
    }
}
