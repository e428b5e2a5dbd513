/*
 * Modal list of robot configurations shown as clickable tiles in a four-column table, with New,
 * Edit, Delete and Exit buttons. Tile clicks keep _selectedRobotConfiguration in step with each
 * tile's selection state, and Edit and Delete act on that selection. New and Edit open
 * RobotConfigurationUI and rebuild the tiles once it reports a saved configuration.
 * RefreshConnections is the one place that clears and repopulates the table, and it also resets
 * the selection.
 */
using Gdk;
using Gtk;
using System;
using RalnoRa.Business.Robots;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Window = Gtk.Window;

namespace XRest.UI_Forms.Robots
{
    internal class RobotsConfigurationUI : Dialog
    {
        /// <summary>
        /// Created in MyBuild; RefreshConnections expects it to hold only
        /// RobotConfigurationObjectUI children.
        /// </summary>
        private Table _tableConnections;
        private readonly int _width = ViewUtils.scale(800);
        private readonly int _height = ViewUtils.scaleHeight(768);        

        private readonly RobotManager _robotManager;
        /// <summary>
        /// Null means no tile is selected; Edit and Delete then show an info message instead of
        /// acting.
        /// </summary>
        private RobotConfiguration _selectedRobotConfiguration;

        public RobotsConfigurationUI(Window parent)
        {
            Decorated = false;
            WindowPosition = WindowPosition.CenterOnParent;
            Modal = true;
            TransientFor = parent;
            TypeHint = WindowTypeHint.Dialog;            
            DeleteEvent += OnDeleteEvent;

            _robotManager = new RobotManager();

            // Fill runs after MyBuild because it needs _tableConnections, and its load errors are
            // logged and shown rather than thrown from the constructor.
            MyBuild();
            ShowAll();
            Fill();
        }

        private void MyBuild()
        {

            try
            {
                var lblTitle = new Label(Language.Translate(46911));
                SkinUtilsUI.Font.SetLabelFont(lblTitle, true, SkinUtilsUI.Font.FontSize.H1);

                SetSizeRequest(_width, _height);

                var fixedContainer = new Fixed();
                SkinUtilsUI.Background.SetFixedBackgroundColor(fixedContainer, _width, _height);

                var mainVbox = new VBox();
                mainVbox.BorderWidth = (uint)ViewUtils.scale(15);
                // The inner box is 5 pixels smaller than the dialog in each direction and is put
                // at 0,0 in the Fixed container.
                mainVbox.SetSizeRequest(_width - 5, _height - 5);                
                mainVbox.PackStart(lblTitle, false, false, 5);

                var frame = new Frame(Language.Translate(46910));
                // Casts the frame's first child to Label to give the frame title the paragraph
                // font.
                SkinUtilsUI.Font.SetLabelFont((frame.Children[0] as Label), false, SkinUtilsUI.Font.FontSize.Paragraph1);

                var scroll = new ScrolledWindow();
                var viewport = new Viewport();
                scroll.Add(viewport);

                // Starts as a homogeneous 1x1 table, so all cells get equal size; Attach in
                // RefreshConnections enlarges it as tiles are added.
                _tableConnections = new Table(1, 1, true) { RowSpacing = 5, ColumnSpacing = 5};
                
                viewport.Add(_tableConnections);
                
                frame.Add(scroll);

                mainVbox.PackStart(frame, true, true, 5);

                var hboxButtonsBottomLeft = new HBox();
                // New and Edit are sensitive only when the license allows the option; Delete and
                // Exit are not gated.
                var btnNew = new XDctrButtonWT(ButtonType.New) { Sensitive = FunctionValidation.LicenseCanUseOption() };
                btnNew.Clicked += BtNew_Clicked;

                var btnEdit = new XDctrButtonWT(ButtonType.Edit) { Sensitive = FunctionValidation.LicenseCanUseOption() };
                btnEdit.Clicked += BtEdit_Clicked;

                var btnDelete = new XDctrButtonWT(ButtonType.Delete);
                btnDelete.Clicked += BtDelete_Clicked;

                var btnExit = new XDctrButtonWT(ButtonType.Exit);
                btnExit.Clicked += BtExit_Clicked;

                hboxButtonsBottomLeft.PackStart(btnNew, false, false, 0);
                hboxButtonsBottomLeft.PackStart(btnEdit, false, false, 5);
                hboxButtonsBottomLeft.PackStart(btnDelete, false, false, 0);

                hboxButtonsBottomLeft.PackEnd(btnExit, false, false, 0);

                mainVbox.PackEnd(hboxButtonsBottomLeft, false, false, 0);

                fixedContainer.Put(mainVbox, 0, 0);

                VBox.Add(fixedContainer);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                MessageDG.ShowError(this, Constant.ApplicationName, exc.Message);
            }
        }

        private void BtDelete_Clicked(XDctrButtonWT button)
        {
            try
            {
                if (_selectedRobotConfiguration == null)
                {
                    MessageDG.ShowInfo(this, string.Empty, Language.Translate(46914));
                    return;
                }

                // Deletion needs a Yes answer; the tiles are then rebuilt, which also clears the
                // selection.
                if (MessageDG.ShowQuestionYesNo(this, "", Language.Translate(46915)) == MessageDG.MessageResponse.Yes)
                {
                    _robotManager.Delete(_selectedRobotConfiguration);
                    RefreshConnections();
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                MessageDG.ShowError(this, Constant.ApplicationName, exc.Message);
            }
        }

        private void BtEdit_Clicked(XDctrButtonWT button)
        {
            try
            {
                if (_selectedRobotConfiguration == null)
                {
                    MessageDG.ShowInfo(this, string.Empty, Language.Translate(46914));
                    return;
                }

                // The child dialog shows itself from its constructor, and the handler attached
                // here fires later, when its OK saves successfully.
                var robotConfigurationUI = new RobotConfigurationUI(this, 650, 350, _selectedRobotConfiguration);

                robotConfigurationUI.OnDataEnter += robotConfiguration =>
                {
                    RefreshConnections();
                };
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                MessageDG.ShowError(this, Constant.ApplicationName, exc.Message);
            }
        }

        private void BtNew_Clicked(XDctrButtonWT button)
        {
            try
            {
                // Repeats the license check that set the button's sensitivity, so a click cannot
                // bypass it.
                if (!FunctionValidation.LicenseCanUseOption())
                {
                    return;
                }

                var robotConfigurationUI = new RobotConfigurationUI(this, 650, 350);

                robotConfigurationUI.OnDataEnter += robotConfiguration =>
                {
                    RefreshConnections();
                };
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                MessageDG.ShowError(this, Constant.ApplicationName, exc.Message);
            }
        }

        /// <summary>
        /// Closing from the window manager and the Exit button both end in Destroy.
        /// </summary>
        protected void OnDeleteEvent(object o, DeleteEventArgs args)
        {
            Destroy();
        }

        /// <summary>
        /// Passes nulls, which OnDeleteEvent never reads.
        /// </summary>
        protected void BtExit_Clicked(XDctrButtonWT button)
        {
            OnDeleteEvent(null, null);
        }

        /// <summary>
        /// Detaches the click handler and disposes each existing tile before rebuilding, so old
        /// tiles no longer change the selection.
        /// </summary>
        private void RefreshConnections()
        {
            foreach (RobotConfigurationObjectUI widget in _tableConnections)
            {
                widget.Clicked -= RobotConfiguration_Clicked;
                _tableConnections.Remove(widget);
                widget.Dispose();
            }

            // Cleared because any previously selected tile has just been disposed.
            _selectedRobotConfiguration = null;

            // Cell edges for Table.Attach: left/right bound the column and top/bottom the row,
            // always one cell apart.
            uint left = 0;
            uint right = 1;
            uint top = 0;
            uint bottom = 1;

            foreach (var robotConfiguration in _robotManager.GetAll())
            {
                var uiObject = new RobotConfigurationObjectUI(robotConfiguration)
                {
                    WidthRequest = ViewUtils.scale(180), 
                    HeightRequest = ViewUtils.scaleHeight(120)
                };

                uiObject.Clicked += RobotConfiguration_Clicked;

                _tableConnections.Attach(uiObject, left, right, top, bottom, AttachOptions.Shrink, AttachOptions.Shrink, 1, 1);

                left++;
                right++;

                // Wraps after four tiles: the fifth (index 4) goes to column 0 of row 1, so tile i
                // sits at column i % 4, row i / 4.
                if (left == 4)
                {
                    left = 0;
                    right = 1;
                    top++;
                    bottom++;
                }
            }
        }

        /// <summary>
        /// Selecting a tile stores its configuration, and deselecting it clears the selection.
        /// </summary>
        protected void RobotConfiguration_Clicked(RobotConfigurationObjectUI uiObject)
        {
            if (uiObject.IsSelected)
            {
                _selectedRobotConfiguration = uiObject.RobotConfigurationData;
            }
            else
            {
                _selectedRobotConfiguration = null;
            }
        }

        /// <summary>
        /// Wraps the first load in the same log-and-show handling as the button handlers.
        /// </summary>
        private void Fill()
        {
            try
            {
                RefreshConnections();
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                MessageDG.ShowError(this, Constant.ApplicationName, exc.Message);
            }
        }
    }
}
