/*
 * Modal, borderless dialog that shows a block of messages in a text view, with buttons to close,
 * to send the text to support and, optionally, to run automatic corrections. The corrections run
 * only after the user confirms and a database backup then completes successfully. At that point a
 * one-shot BackupCompleted handler moves onto the GTK main loop, runs the SaftBO rectify routines
 * and replaces the text with their combined, de-duplicated results. Each constructor first sets
 * the fields that MyBuild reads, which is why MyBuild is called last.
 */
using System;
using Gtk;
using static RalnoRa.Utils.Localization;
using System.Collections.Generic;
using RalnoRa.Utils;
using System.Linq;
using RalnoRa.Data;
using System.IO;
using static XRest.SkinUtilsUI;
using BackupUtilCLR = RalnoRa.Utils.BackupUtilCLR;
using RalnoRa.Business;
using RalnoRa.Business.SAFT;

namespace XRest
{
    public class ErrorReportWindowUI : Dialog
    {
        List<string> _stringList;
        /// <summary>
        /// Text that MyBuild places in the view, replaced after a rectification run; the support
        /// button reads the view's buffer rather than this field.
        /// </summary>
        string _tvText;
        string _title;
        /// <summary>
        /// Passed on to SupportUtil only.
        /// </summary>
        string _saftFullPath;
        TextView _tv;
        XDctrButtonWT suportBt;
        XDctrButtonWT rectifyBt;
        XDctrButtonWT exitBt;
        /// <summary>
        /// Whether MyBuild packs the rectify button; the parameterless constructor leaves it false.
        /// </summary>
        bool _showRectifyBt;

        /// <summary>
        /// Setting this later does not change the text shown, which the constructor builds once.
        /// </summary>
        public List<string> StringList
        {
            get { return _stringList; }
            set { _stringList = value; }
        }

        /// <summary>
        /// Builds the dialog with no messages or title; only the exit and support buttons appear.
        /// </summary>
        public ErrorReportWindowUI(Window parent)
        {
            Decorated = false;
            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            MyBuild();
        }

        public ErrorReportWindowUI(Window parent, List<string> stringList, bool showRectify, string title = null, string saftPath = null)
        {
            Decorated = false;
            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;

            _stringList = stringList;
            // Without a title, a translated default is used.
            _title = title ?? Language.Translate(43620);
            _saftFullPath = saftPath;
            _showRectifyBt = showRectify;

            // Each message becomes one line of the view text and is also appended to fixsaft.log
            // in the log folder.
            foreach (var item in stringList)
            {
                _tvText += item + "\n";
                Log.Write(item, Constant.PathLog + "fixsaft.log");
            }
            MyBuild();
        }

        public ErrorReportWindowUI(Window parent, string str, bool showRetify, string title = null, string saftPath = null)
        {
            Decorated = false;
            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;

            // The text arrives already joined, so no list is kept and nothing is logged.
            _stringList = null;
            _title = title ?? Language.Translate(43620);
            _saftFullPath = saftPath;
            _showRectifyBt = showRetify;
            _tvText = str;
            MyBuild();
        }

        void MyBuild()
        {
            // Any exception while building is logged and swallowed, leaving the dialog only as
            // complete as it got.
            try
            {
                SetSizeRequest(600, 480);
                Label title = new Label(_title);
                Font.SetLabelFont(title, false, Font.FontSize.H1);

                ScrolledWindow windowScroll = new ScrolledWindow();
                windowScroll.SetSizeRequest(570, 350);

                _tv = new TextView();
                _tv.Buffer.Text = _tvText;
                windowScroll.Add(_tv);

                // Exit is packed at the end of the button row, so it sits on the right, while
                // rectify and support are packed from the left.
                exitBt = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);
                exitBt.HeightRequest = 45;
                exitBt.Clicked += (XDctrButtonWT button) =>
                {
                    Destroy();
                };

                rectifyBt = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Accept);
                rectifyBt.Text = Language.Translate(43622);
                rectifyBt.HeightRequest = 45;
                rectifyBt.Clicked += HandleRectifyClicked;

                suportBt = new XDctrButtonWT();
                suportBt.Text = Language.Translate(43623);
                suportBt.HeightRequest = 45;
                suportBt.Clicked += HandleSuportClicked;

                Fixed innerFixed = new Fixed();
                Background.SetFixedBackgroundColor(innerFixed, 600, 480);

                VBox innerVBox = new VBox();
                innerVBox.SetSizeRequest(600, 480);

                HBox hbox = new HBox();
                hbox.PackStart(title, true, true, 10);
                innerVBox.PackStart(hbox, true, true, 10);

                hbox = new HBox();
                hbox.PackStart(windowScroll, true, true, 10);
                innerVBox.PackStart(hbox, true, true, 10);

                hbox = new HBox();
                hbox.PackEnd(exitBt, false, false, 10);
                if (_showRectifyBt)
                {
                    hbox.PackStart(rectifyBt, false, false, 10);
                }

                hbox.PackStart(suportBt, false, false, 10);
                innerVBox.PackStart(hbox, true, true, 10);

                innerFixed.Put(innerVBox, 0, 0);
                VBox.Add(innerFixed);
                ShowAll();
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        protected void HandleRectifyClicked(XDctrButtonWT button)
        {
            try
            {
                if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(43625)) == MessageDG.MessageResponse.Yes)
                {
                    // Default backup folder: two levels above the current working directory,
                    // resolved to an absolute path.
                    var backupPath = System.IO.Path.GetFullPath(".." + System.IO.Path.DirectorySeparatorChar +
                        ".." + System.IO.Path.DirectorySeparatorChar +
                        "backups");
                    // A configured backup folder is used only if it exists. Otherwise the default
                    // folder is created when missing and saved into the terminal configuration, so
                    // later backups use it.
                    if (!string.IsNullOrEmpty(IniFile.TerminalConfiguration.BackupPath) && Directory.Exists(IniFile.TerminalConfiguration.BackupPath))
                    {
                        backupPath = IniFile.TerminalConfiguration.BackupPath;
                    }
                    else
                    {
                        if (!Directory.Exists(backupPath))
                        {
                            Directory.CreateDirectory(backupPath);
                        }
                        IniFile.TerminalConfiguration.BackupPath = backupPath;
                        new TerminalProvider(Db.CurrentDatabase.Clone()).Save(IniFile.TerminalConfiguration, false);
                    }
                    // The handler is attached before the backup starts and removes itself when
                    // the backup completes, so each click runs the corrections once.
                    EventHandler<BackupUtilCLR.ReturnCodeArgs> backupCompleted = null;
                    backupCompleted = (sender, e) =>
                    {
                        BackupUtil.BackupCompleted -= backupCompleted;
                        // Any other completion code only detaches the handler, so no corrections
                        // run and the dialog stays as it was.
                        if (e.Code == BackupUtilCLR.BackupCompletedStatus.Successfull)
                        {
                            // Application.Invoke queues the work on the GTK main loop, where the
                            // widgets can be updated.
                            Application.Invoke((a, b) =>
                            {
                                _tvText = Language.Translate(43626);
                                _tv.Buffer.Text = _tvText;
                                rectifyBt.Sensitive = false;
                                suportBt.Sensitive = false;
                                _tv.Sensitive = false;
                                exitBt.Sensitive = false;
                                // Pumping pending events draws the progress text and disabled
                                // controls before the rectify calls occupy the main loop.
                                while (Application.EventsPending())
                                    Application.RunIteration();

                                var test = new List<string>();
                                test.AddRange(SaftBO.RectifyCloseDateDifferents());
                                test.AddRange(SaftBO.RectifyNegativeMeal());
                                test.AddRange(SaftBO.RectifyNegativeLines());
                                test.AddRange(SaftBO.RectifyCustomers());
                                test.AddRange(SaftBO.RectifyHeaderWithoutBodys());
                                test.AddRange(SaftBO.RectifyInvalidCharaters());

                                // On SQLite only, VACUUM rebuilds the database file after the
                                // corrections.
                                if (IniFile.DbType == DbTypes.SQLITE)
                                {
                                    Db.CurrentDatabase.ExecuteCommand("VACUUM");
                                }

                                // Different routines can report the same message; Distinct keeps
                                // the first occurrence of each.
                                test = test.Distinct().ToList();

                                _tvText = string.Empty;
                                foreach (var item in test)
                                {
                                    _tvText += item + "\n";
                                    Log.Write(item, Constant.PathLog + "fixsaft.log");
                                }
                                _tv.Buffer.Text = _tvText;
                                rectifyBt.Sensitive = true;
                                suportBt.Sensitive = true;
                                _tv.Sensitive = true;
                                exitBt.Sensitive = true;
                            });
                        }
                    };
                    BackupUtil.BackupCompleted += backupCompleted;
                    BackupUtil.StartEventBackup(backupPath, this);
                }
            }
            catch (Exception e)
            {
                // Errors while asking or preparing the backup are logged and the controls
                // re-enabled; the completion handler runs later, outside this try block.
                Log.Write(e);
                rectifyBt.Sensitive = true;
                suportBt.Sensitive = true;
                _tv.Sensitive = true;
                exitBt.Sensitive = true;
            }
        }

        protected void HandleSuportClicked(XDctrButtonWT button)
        {
            // Sends whatever the view currently shows, including rectification results if there
            // are any, together with _saftFullPath.
            SupportUtil su = new SupportUtil(this, _tv.Buffer.Text, _saftFullPath);
            su.StartT();
        }
    }
}
