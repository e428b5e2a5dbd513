/*
 * Builds a borderless modal utility dialog from settings objects: a title, a stack of nested
 * containers for content, and a button row, with an on-screen keyboard button added on show when
 * the dialog holds text or numeric inputs. BuildWindow must run first, since it creates both
 * generators and the base box, and SetOrientation then pushes the main box that the Append methods
 * pack into. Matching Push and Pop calls for frames, boxes, notebooks and tabs move a box stack
 * and a container stack and adjust counters, which CheckFinalConstruction checks once building is
 * done. ExitWindow disposes the generators, unhooks the keyboard handler and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using XRest.UI_Widget.Bindable.Builder;
using XRest.UI_Widget.Bindable.Builder.Exceptions;
using XRest.UI_Widget.Bindable.Custom;
using XRest.UI_Widget.Bindable.Types;
using XRest.UI_Widget.Bindable.WidgetGenerator;
using XRest.UI_Widget.Bindable.WidgetSettings;
using Gdk;
using Gtk;
using RalnoRa.Framework;
using RalnoRa.Service;
using RalnoRa.Utils;
using Box = Gtk.Box;
using Label = Gtk.Label;
using Widget = Gtk.Widget;
using Window = Gtk.Window;

namespace XRest.UI_Widget.Bindable
{
    public abstract class XDBindableWindow<TBindableBase> : BindableWindow<TBindableBase> where TBindableBase : BindableBase
    {
        /// <summary>
        /// Open-container counters: each Push method increments one and its matching Pop decrements
        /// it, and CheckFinalConstruction requires every one of them to be back at zero.
        /// </summary>
        private int _frameCount;
        private int _tabControlCount;
        private int _tabCount;
        private int _boxCount;

        /// <summary>
        /// The top entry is the box every Append method packs into; it is dynamic so PackStart and
        /// PackEnd resolve at runtime on whatever the container generator returned.
        /// </summary>
        private readonly Stack<dynamic> _boxStack = new Stack<dynamic>();
        /// <summary>
        /// Holds open notebooks only; tabs are added to its top entry, while their content boxes go
        /// on the box stack.
        /// </summary>
        private readonly Stack<dynamic> _containerStack = new Stack<dynamic>();

        /// <summary>
        /// Vertical box filling the dialog: the title is packed at the start, the main box after
        /// it, and the button row at the end.
        /// </summary>
        private dynamic _baseBox;
        private dynamic _buttonBox;
        private dynamic _mainBox;

        private WindowProperties _properties;
        private WidgetGenerator.WidgetGenerator _widgetGenerator;
        private ContainerGenerator _containerGenerator;
        /// <summary>
        /// Kept so ExitWindow can remove the click handler that ShowAll attached.
        /// </summary>
        private XDctrButtonWT _keyboardButton;
        /// <summary>
        /// Subtracted from the scaled width of the base box, so it is 4 pixels narrower than the
        /// Fixed that holds it.
        /// </summary>
        private const int _dialogLeftSpacing = 4;

        /// <summary>
        /// Must be called before any other builder method, because the generators and _baseBox it
        /// creates are used by all of them.
        /// </summary>
        public void BuildWindow(WindowProperties properties)
        {
            _properties = properties;

            _containerGenerator = new ContainerGenerator(this);
            _widgetGenerator = new WidgetGenerator.WidgetGenerator(this);

            WidgetSizing = _properties.WidgetSizing;

            Decorated = false;

            Modal = true;
            TypeHint = WindowTypeHint.Utility;

            // Gives the dialog a parent, which CenterOnParent below positions it against.
            TransientFor = WidgetUtil.GetActiveWindow();

            // Gets Max Size
            WidthRequest = ViewUtils.scale(_properties.Width);
            // Width goes through scale and height through scaleHeight; the Fixed and base box
            // below use the same pair.
            HeightRequest = ViewUtils.scaleHeight(_properties.Height);

            WindowPosition = WindowPosition.CenterOnParent;

            Title = _properties.Title;

            DeleteEvent += XDBindableWindow_DeleteEvent;

            // A Fixed sized to the window carries the background colour and holds the base box at
            // its origin.
            Fixed fix = new Fixed();

            fix.WidthRequest = ViewUtils.scale(_properties.Width);
            fix.HeightRequest = ViewUtils.scaleHeight(_properties.Height);

            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, ViewUtils.scale(_properties.Width), ViewUtils.scaleHeight(_properties.Height));

            VBox.Add(fix);

            _baseBox = new VBox { BorderWidth = 15 };

            _baseBox.SetSizeRequest(ViewUtils.scale(_properties.Width) - _dialogLeftSpacing, ViewUtils.scaleHeight(_properties.Height));

            fix.Put(_baseBox, 0, 0);

            // Title
            Label titleLabel = new Label(_properties.Title)
            {
                Xalign = 0.5f
            };

            SkinUtilsUI.Font.SetLabelFont(titleLabel, true, SkinUtilsUI.Font.FontSize.H2);

            _baseBox.PackStart(titleLabel, false, true, 0);
            // Binds the label text to ViewTitle, so the data context can replace the initial title
            // taken from the properties.
            BindWidgetProperty(titleLabel, "Text", "ViewTitle");
            
            _buttonBox = new HBox { Spacing = 5 };

            // Packed from the end, so the button row stays at the bottom even though content is
            // later packed from the start.
            _baseBox.PackEnd(_buttonBox, false, false, 0);

            // Loaded after the base layout exists; later builder calls request widgets and
            // containers from these generators.
            _containerGenerator.Load();
            _widgetGenerator.Load();
        }

        /// <summary>
        /// Closing through the window manager runs the same teardown as the exit button.
        /// </summary>
        private void XDBindableWindow_DeleteEvent(object o, DeleteEventArgs args)
        {
            ExitWindow(null);
        }

        #region Core Functionality

        /// <summary>
        /// The main box becomes the bottom entry of the box stack, which CheckFinalConstruction
        /// expects to be the only one left; it fills, expands per the settings, and gets 10 pixels
        /// of padding.
        /// </summary>
        public void SetOrientation(BoxSettings boxSettings)
        {
            _mainBox = _containerGenerator.GetContainer(ContainerType.Box, boxSettings);

            _baseBox.PackStart(_mainBox, boxSettings.UseAvailableSpace, true, 10);

            _boxStack.Push(_mainBox);
        }

        /// <summary>
        /// Buttons come from the widget generator in order; a button whose BindClickedTo equals
        /// primaryCommandName is held back and packed from the end, and the rest are packed from
        /// the start.
        /// </summary>
        public void SetWindowButtons(bool hasExitButton, string primaryCommandName, params ButtonSettings[] configurations)
        {
            XDctrButtonWT defaultButton = null;

            foreach (ButtonSettings configuration in configurations)
            {
                XDctrButtonWT button = (XDctrButtonWT)_widgetGenerator.GetWidget(typeof(ButtonSettings), configuration);

                ExtraBindings(button, configuration.ExtraBindings);

                // Check for Default Button
                if (configuration.BindClickedTo == primaryCommandName)
                {
                    defaultButton = button;
                }
                else
                {
                    _buttonBox.PackStart(button, false, false, 0);
                }
            }

            if (defaultButton != null)
                _buttonBox.PackEnd(defaultButton, false, false, 0);

            // The exit button is packed from the end after the default button, so GTK places it
            // just to the left of the default button.
            if (!hasExitButton)
                return;

            XDctrButtonWT exitButton = new XDctrButtonWT(ButtonType.Exit);
            exitButton.Clicked += ExitWindow;

            _buttonBox.PackEnd(exitButton, false, false, 0);
        }

        /// <summary>
        /// Called when the user clicks any button and Destroys the Bindable Window.
        /// </summary>
        /// <param name="button"></param>
        public void ExitWindow(XDctrButtonWT button = null)
        {
            // The generators are nulled after disposal, so builder methods that use them cannot
            // run after exit.
            _widgetGenerator.Dispose();
            _widgetGenerator = null;

            _containerGenerator.Dispose();
            _containerGenerator = null;

            if (_keyboardButton != null)
            {
                // Detaches the keyboard handler before the window is disposed.
                _keyboardButton.Clicked -= ButtonKeyboard_Clicked;
            }

            Close();
            Dispose();
        }

        #endregion Core Functionality

        #region Generators
        
        /// <summary>
        /// Generates a label and a widget, packs both into a new box oriented by pairSettings, and
        /// packs that box into the current top box; without pairSettings the pair is horizontal,
        /// start-aligned, unpadded and not expanding.
        /// </summary>
        public void AppendLabelWidgetPair(LabelSettings labelSettings, BaseWidgetSettings settings, WidgetPairSettings pairSettings = null)
        {
            if (pairSettings == null)
            {
                pairSettings = new WidgetPairSettings(ContentOrientation.Horizontal)
                {
                    Orientation = ContentOrientation.Horizontal,
                    WidgetAlignment = WidgetAlignment.Start,
                    Padding = 0,
                    UseAvailableSpace = false
                };
            }

            dynamic label = _widgetGenerator.GetWidget(typeof(LabelSettings), labelSettings);
            ExtraBindings(label, labelSettings.ExtraBindings);

            dynamic widget = _widgetGenerator.GetWidget(settings.GetType(), settings);
            ExtraBindings(widget, settings.ExtraBindings);

            dynamic box = _containerGenerator.GetContainer(ContainerType.Box, new BoxSettings(pairSettings.Orientation));

            box.PackStart(label, labelSettings.UseAvailableSpace, labelSettings.UseAvailableSpace, 0);

            // End alignment packs the widget from the far edge of the pair box, leaving the free
            // space between it and the label.
            if (pairSettings.WidgetAlignment == WidgetAlignment.End)
            {
                box.PackEnd(widget, settings.UseAvailableSpace, true, 0);
            }
            else
            {
                box.PackStart(widget, settings.UseAvailableSpace, true, 0);
            }

            _boxStack.Peek().PackStart(box, pairSettings.UseAvailableSpace, pairSettings.UseAvailableSpace, pairSettings.Padding);
        }

        /// <summary>
        /// Returns the generated and bound widget without packing it anywhere; the caller places
        /// it.
        /// </summary>
        public Widget CreateWidget(BaseWidgetSettings settings)
        {
            dynamic widget = _widgetGenerator.GetWidget(settings.GetType(), settings);

            ExtraBindings(widget, settings.ExtraBindings);

            return widget;
        }

        /// <param name="settings"></param>
        /// <param name="expand">Defaults to the settigns useavailablespace</param>
        /// <param name="fill">Defaults to true</param>
        /// <param name="padding">Defaults to 0</param>
        public void AppendWidget(BaseWidgetSettings settings, bool? expand = null, bool fill = true, uint padding = 0)
        {
            if (expand == null)
            {
                expand = settings.UseAvailableSpace;
            }

            dynamic widget = _widgetGenerator.GetWidget(settings.GetType(), settings);

            ExtraBindings(widget, settings.ExtraBindings);

            // Goes into whichever box is currently on top of the box stack, that is, the innermost
            // open frame, box or tab.
            _boxStack.Peek().PackStart(widget, expand.Value, fill, padding);
        }

        /// <summary>
        /// Packed as given, with no generation or extra bindings; it never expands but fills its
        /// slot.
        /// </summary>
        public void AppendCustomWidget(BindableWidget widget)
        {
            _boxStack.Peek().PackStart(widget, false, true, 0);
        }

        /// <summary>
        /// The spacer expands and fills, taking up free space in the current box; Location picks
        /// whether it joins the start-packed or end-packed children.
        /// </summary>
        public void AppendSpace(SpaceSettings spaceSettings)
        {
            dynamic spacer = _widgetGenerator.GetWidget(typeof(SpaceSettings), spaceSettings);

            if (spaceSettings.Location == SpaceLocation.Start)
            {
                _boxStack.Peek().PackStart(spacer, true, true, 0);
            }
            else
            {
                _boxStack.Peek().PackEnd(spacer, true, true, 0);
            }
        }

        /// <summary>
        /// Each BindableData binds itself against this window and the widget; a null array means no
        /// extra bindings.
        /// </summary>
        private void ExtraBindings(dynamic widget, BindableData[] extraWidgetBindings)
        {
            if (extraWidgetBindings == null)
                return;

            foreach (BindableData extraWidgetBinding in extraWidgetBindings)
            {
                extraWidgetBinding.Bind(this, widget);
            }
        }

        #endregion Generators

        #region Private Container Methods

        /// <summary>
        /// Without settings, a default TabControlSettings is used. The notebook is packed into the
        /// current box but pushed only onto the container stack, so content can be appended to it
        /// only after PushNewNotebookTab.
        /// </summary>
        public void PushNewNotebook(TabControlSettings settings = null)
        {
            settings ??= new TabControlSettings();

            var tabControl = _containerGenerator.GetContainer(ContainerType.TabControl, settings);

            _boxStack.Peek().PackStart(tabControl, settings.UseAvailableSpace, true, 0);

            _containerStack.Push(tabControl);

            _tabControlCount++;
        }

        public void PushNewNotebookTab(TabSettings tabSettings)
        {
            // Stack.Peek throws InvalidOperationException on an empty stack, so a notebook must be
            // pushed first; any other container on top makes this return without adding a tab.
            if (!(_containerStack.Peek() is NotebookXD))
                return;

            // This provides a default content container type which is a box.
            dynamic tabContent;

            // Without supplied content, a box with a 5-pixel border is generated and stored on
            // tabSettings before the tab is generated from those same settings.
            if (tabSettings.Content == null)
            {
                tabContent = _containerGenerator.GetContainer(ContainerType.Box, new BoxSettings(tabSettings.Orientation));
                tabContent.BorderWidth = 5;

                tabSettings.Content = (Box)tabContent;
            }
            else
            {
                tabContent = tabSettings.Content;
            }

            var _newTab = _containerGenerator.GetContainer(ContainerType.Tab, tabSettings);

            var parentWidget = _containerStack.Peek();
            if (parentWidget != null)
                parentWidget.AddNewTab(_newTab);

            // The tab content becomes the current box, so widgets appended until PopNotebookTab
            // land in this tab.
            _boxStack.Push(tabContent);

            _tabCount++;
        }

        /// <summary>
        /// Pops only the tab content box; the notebook stays on the container stack until
        /// PopNotebook.
        /// </summary>
        public void PopNotebookTab()
        {
            _boxStack.Pop();

            _tabCount--;
        }

        public void PopNotebook()
        {
            _containerStack.Pop();

            _tabControlCount--;
        }

        #endregion Private Container Methods

        #region Public

        #region Frames

        /// <summary>
        /// The frame wraps a fresh box. The frame is packed into the current box, but the inner box
        /// is what gets pushed, so appended widgets end up inside the frame.
        /// </summary>
        public void PushNewFrame(FrameSettings settings)
        {
            //Create Container
            var box = _containerGenerator.GetContainer(ContainerType.Box, new BoxSettings(settings.Orientation));
            dynamic frame = _containerGenerator.GetContainer(ContainerType.Frame, settings);

            //Add box to frame
            frame.Add(box);

            _boxStack.Peek().PackStart(frame, settings.UseAvailableSpace, true, 0);

            _boxStack.Push(box);

            _frameCount++;
        }

        public void PopFrame()
        {
            _boxStack.Pop();

            _frameCount--;
        }

        #endregion Frame

        #region Box

        /// <summary>
        /// The new box both expands and fills per UseAvailableSpace, then becomes the current box
        /// until PopBox.
        /// </summary>
        public void PushNewBox(BoxSettings widgetSettings)
        {
            var box = _containerGenerator.GetContainer(ContainerType.Box, widgetSettings);

            _boxStack.Peek().PackStart(box, widgetSettings.UseAvailableSpace, widgetSettings.UseAvailableSpace, 0);

            _boxStack.Push(box);

            _boxCount++;
        }

        public void PopBox()
        {
            _boxStack.Pop();

            _boxCount--;
        }

        #endregion Box

        #endregion Public

        /// <summary>
        /// Checks run in order frames, tabs, boxes, notebooks, then stack sizes, and the first
        /// failure throws. For example, one PushNewFrame without PopFrame leaves _frameCount at 1
        /// and raises the frame message.
        /// </summary>
        public void CheckFinalConstruction()
        {
            if (_frameCount != 0)
                throw new WindowBuilderConstructionException($"At the end of Prepare()/Show(), 0 {nameof(Frame)}s should be left hanging. {_frameCount} {nameof(Frame)}(s) were found. Check for {nameof(Frame)}() uses without an associated Generate{nameof(Frame)}()");

            if (_tabCount != 0)
                throw new WindowBuilderConstructionException($"At the end of Prepare()/Show(), 0 Tabs should be left hanging. {_tabCount} Tab(s) were found. Check for Tab() uses without an associated GenerateTab()");

            if (_boxCount != 0)
                throw new WindowBuilderConstructionException($"At the end of Prepare()/Show(), 0 {nameof(Box)}s should be left hanging. {_boxCount} {nameof(Box)}(s) were found. Check for {nameof(Box)}() uses without an associated Generate{nameof(Box)}()");

            if (_tabControlCount != 0)
                throw new WindowBuilderConstructionException($"At the end of Prepare()/Show(), 0 TabControls should be left hanging. {_tabControlCount} TabControl(s) were found. Check for TabControl() uses without an associated GenerateTabControl()");

            // Only the main box from SetOrientation may remain, so skipping SetOrientation leaves
            // a count of 0 and fails here as well.
            if (_boxStack.Count != 1)
                throw new WindowBuilderConstructionException("At the end of Prepare()/Show(), there should be only one box left in the stack. (the main one)" +
                                                             $" {_boxStack.Count} boxes were found." +
                                                             " Check for Box() uses without an associated GenerateBox()");
            if (_containerStack.Count != 0)
                throw new WindowBuilderConstructionException("At the end of Prepare()/Show(), 0 containers should be left in the container stack." +
                                                             $" {_containerStack.Count} containers were found." +
                                                             " Check for TabControl() uses without an associated GenerateTabControl()");
        }

        /// <summary>
        /// A keyboard button is added when the window contains an Entry, EntryXD, TextView or
        /// SpinButton and a button row exists. The first-child check stops a second keyboard button
        /// being added when ShowAll runs again, for example through Run.
        /// </summary>
        public virtual void ShowAll()
        {
            if (WidgetUtil.WidgetHasChildrenOfType(this, typeof(Entry), typeof(EntryXD), typeof(TextView), typeof(SpinButton)) && _buttonBox != null
                && (_buttonBox.Children.Length == 0 || ((XDctrButtonWT)_buttonBox.Children[0]).ButtonType != ButtonType.Keyboard))
            {
                _keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
                _keyboardButton.Clicked += ButtonKeyboard_Clicked;
                _buttonBox.PackStart(_keyboardButton, false, true, 0);
                // PackStart puts it after the start-packed buttons, so ReorderChild moves it to
                // the very front of the row.
                _buttonBox.ReorderChild(_keyboardButton, 0);
            }

            DataContext.RaisePropertyChanged("");

            base.ShowAll();
        }

        /// <summary>
        /// Hides the base Run so the keyboard button and data refresh from ShowAll happen before
        /// the modal loop starts; the base result is returned unchanged.
        /// </summary>
        public virtual new int Run()
        {

            ShowAll();

            return base.Run();
        }

        /// <summary>
        /// Chooses a keyboard by the focused widget's type. EntryXD is matched before Entry because
        /// EntryXD is assignable to Entry, and with no focus nothing happens.
        /// </summary>
        private void ButtonKeyboard_Clicked(XDctrButtonWT button)
        {
            switch (Focus)
            {case null:
                    return;
                case EntryXD entry:
                    switch (entry.Format)
                    {
                        case EntryXD.FormatType.Text:
                            // Passes a reference to the local pattern variable, not to any field.
                            new KeyboardWT(this, ref entry);
                            break;
                        case EntryXD.FormatType.Integer:
                            XDctrNumericKeyboardWT numericKeyboard = new XDctrNumericKeyboardWT(this, "");
                            // The numeric keyboard result is cast to int, which truncates toward
                            // zero: 12.9 becomes 12 and is written as "12".
                            int integerValue = (int)numericKeyboard.Run();
                            entry.Text = integerValue.ToString(CultureInfo.InvariantCulture);
                            break;
                        case EntryXD.FormatType.Decimal:
                            XDctrNumericKeyboardWT decimalKeyboard = new XDctrNumericKeyboardWT(this, "");
                            decimal decimalValue = (decimal)decimalKeyboard.Run();
                            // Invariant culture fixes the decimal separator as a dot, so 12.5 is
                            // written "12.5" whatever the current locale.
                            entry.Text = decimalValue.ToString(CultureInfo.InvariantCulture);
                            break;
                        default:
                            // Other formats use the text keyboard through an Entry-typed local,
                            // which the ref parameter requires.
                            Entry plainEntry = entry;
                            new KeyboardWT(this, ref plainEntry);
                            break;
                    }

                    break;
                case TextView textAreaView:
                    // The text keyboard for a multi-line TextView is explicitly made modal.
                    new KeyboardWT(this, ref textAreaView) {Modal = true};
                    break;
                // Any other focused Entry that is not an EntryXD gets the text keyboard.
                case Entry stringEntry:
                    new KeyboardWT(this, ref stringEntry);
                    break;
                default:
                    if (Focus is SpinButton spinButton)
                    {
                        XDctrNumericKeyboardWT numericKeyboard = new XDctrNumericKeyboardWT(this, "");
                        double doubleValue = numericKeyboard.Run();
                        spinButton.Value = doubleValue;
                    }
                    break;
            }
        }
    }
}
