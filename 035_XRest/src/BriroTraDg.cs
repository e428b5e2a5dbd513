/*
 * Builds a borderless settings window, opened from a tray icon, for a list of timed scripts. Each
 * script is set to run daily at a time, on chosen weekdays at a time, or repeatedly at an
 * interval. The constructor loads settings and language and retries Db.Connect, quitting the
 * application if that keeps failing. It then lays out widgets on a Fixed container, creates the
 * tray icon and fills the list from config.xml. The add and delete buttons change the list and
 * then rewrite config.xml through SaveXml, whose element order LoadXml reads back by position. The
 * frequency combo decides which input group is visible, and the tray menu either quits or shows
 * the window again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using Gdk;
using Gtk;
using Action = Gtk.Action;
using Color = Pango.Color;
using Image = Gtk.Image;
using Pixbuf = Gdk.Pixbuf;
using Point = Gdk.Point;
using Window = Gtk.Window;
using System.IO;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace XRest
{
    /// <summary>
    /// The window is hidden rather than destroyed by its OK button, so the tray icon's Config item
    /// can show the same instance again.
    /// </summary>
    public class BriroTraDg : Window
    {
        #region atributos
        /// <summary>
        /// Shows the scheduled items; SaveXml writes whatever its adapter's Data holds, so the
        /// list, not _data, is what reaches config.xml.
        /// </summary>
        private readonly ListViewWT _list;
        private readonly Entry _txScript;
        private readonly ComboBox _cbFrequency;
        private readonly Label _lbTime;
        private readonly Entry _txTime;
        private readonly Label _lbInterval;
        private readonly Entry _txInterval; // Intervalo
        private readonly ComboBox _cbInterval; // Intervalo 
        private readonly Label _checks;
        private readonly CheckButton _ckMon;
        private readonly CheckButton _ckTue;
        private readonly CheckButton _ckWed;
        private readonly CheckButton _ckThu;
        private readonly CheckButton _ckFri;
        private readonly CheckButton _ckSat;
        private readonly CheckButton _ckSun;
        /// <summary>
        /// Handed to the ScriptAdapter that fills _list once in the constructor; the class never
        /// reads it directly after that.
        /// </summary>
        private readonly List<TimedScriptBE> _data;
        /// <summary>
        /// Despite its name, this holds the images/common/icon folder, two levels above the working
        /// directory; only the tray icon file is taken from it.
        /// </summary>
        private readonly string _skinsPath;
        /// <summary>
        /// Holds the skins/Base/system/controls folder, from which the add and delete button images
        /// are loaded.
        /// </summary>
        private readonly string _iconPath;
        /// <summary>
        /// Kept as a field so the Quit menu handler can clear it after Application.Quit.
        /// </summary>
        private StatusIcon _trayIcon;

        #endregion
        #region Construtores

        /// <summary>
        /// The order matters: the ini file and language must be loaded before any Translate call,
        /// and Db must connect before GlobalVars loads its configuration. After that the widgets
        /// are built, the tray icon is created and LoadXml fills the list.
        /// </summary>
        public BriroTraDg()
            :base("Config")
        {
            _data = new List<TimedScriptBE>();
            _skinsPath = System.IO.Path.GetFullPath(".." + System.IO.Path.DirectorySeparatorChar + ".." + System.IO.Path.DirectorySeparatorChar + "images" + System.IO.Path.DirectorySeparatorChar + "common" + System.IO.Path.DirectorySeparatorChar + "icon");
            _iconPath = System.IO.Path.GetFullPath(".." + System.IO.Path.DirectorySeparatorChar + ".." + System.IO.Path.DirectorySeparatorChar + "images" + System.IO.Path.DirectorySeparatorChar + "skins" + System.IO.Path.DirectorySeparatorChar + "Base" + System.IO.Path.DirectorySeparatorChar + "system" + System.IO.Path.DirectorySeparatorChar + "controls");
            IniFile.Load(); // Load Ini File 
            // A blank server path is replaced by the local database path, so later steps always
            // see a non-empty value.
            if (Constant.PathServerDatabase.Trim() == string.Empty)
            {
                Constant.PathServerDatabase = Constant.PathDatabase; // primeira vez
            }            
            Localization.Language = new Languages(IniFile.Lang);                        
            Db.Configure();                                        
            // Zero is the only result the code treats as success. On failure it waits one second,
            // then makes up to three more attempts with no pause between them. For example, a
            // failure followed by a success on the second retry breaks out of the loop with res 0
            // and construction continues.
            var res = Db.Connect();
            if (res != 0)
            {
                Thread.Sleep(1000);
                for (byte i = 0; i < 3; i++)
                {
                    res = Db.Connect();
                    if (res == 0)break;
                }
                if (res != 0)
                {                    
                    // A non-negative code is passed to Translate as the message id itself. Any
                    // negative code falls back to one fixed message id.
                    if (res >= 0)
                    {
                        MessageDialog d = new MessageDialog(null, DialogFlags.Modal, Gtk.MessageType.Error,
                            ButtonsType.Close, Localization.Language.Translate(res));
                    }
                    else
                    {
                        MessageDialog d = new MessageDialog(null, DialogFlags.Modal, Gtk.MessageType.Error,
                            ButtonsType.Close, Localization.Language.Translate(20197));
                    }                 
                    // Returning here leaves the construction unfinished: no widgets, tray icon or
                    // list are created and the readonly widget fields stay null.
                    Application.Quit();
                    return;
                }
            }
            // Runs only once a connection attempt has returned 0, since every failing path quits
            // before this point.
            GlobalVars.LoadInitialConfigurations(false); //load info to global variables            

            // Without decoration the window has no close button of its own; it is left through the
            // OK button, which hides it, or through a delete event, which destroys it.
            Decorated = false; // nao tem borda nem botoes
            SetDefaultSize(ViewUtils.scale(600), ViewUtils.scaleHeight(410));
            DeleteEvent += SysTrayConfigDG_Delete;
            WindowPosition = WindowPosition.CenterAlways;
            // Every widget is placed at an absolute position scaled by ViewUtils. The list
            // occupies the left column at x 20, and the editing controls share the column starting
            // at x 290.
            var vfm = new Fixed
                          {
                              WidthRequest = ViewUtils.scale(600),
                              HeightRequest = ViewUtils.scaleHeight(410)
                          };
            Add(vfm);
            var ex = new Label("Script");
            ex.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(14).ToString()));
            ex.WidthRequest = ViewUtils.scale(250);
            ex.HeightRequest = ViewUtils.scaleHeight(30);
            ex.Xalign = 0f;
            vfm.Put(ex, ViewUtils.scale(290), ViewUtils.scaleHeight(20));
            _txScript = new Entry
                            {
                                WidthRequest = ViewUtils.scale(220),
                                HeightRequest = ViewUtils.scaleHeight(30)
                            };
            vfm.Put(_txScript, ViewUtils.scale(290), ViewUtils.scaleHeight(50));
            var ax = new Button(Localization.Language.Translate(10432))
                         {
                             WidthRequest = ViewUtils.scale(60),
                             HeightRequest = ViewUtils.scaleHeight(30)
                         };
            ax.Clicked += HandleClicked;
            vfm.Put(ax, ViewUtils.scale(520), ViewUtils.scaleHeight(50));

            var dx = new Label(Localization.Language.Translate(10368) + ": ");
            dx.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(14).ToString()));
            dx.WidthRequest = ViewUtils.scale(150);
            dx.HeightRequest = ViewUtils.scaleHeight(30);
            dx.Xalign = 0f;
            vfm.Put(dx, ViewUtils.scale(290), ViewUtils.scaleHeight(90));

            // The index of each entry matters: HandleClicked1 and HandleChanged treat 0 as daily,
            // 1 as specific days and 2 as repeated.
            string[] ei = {                                
                                 Localization.Language.Translate(15047),
                                 Localization.Language.Translate(15048),
                                 Localization.Language.Translate(15049)
                             };
            // Active starts at 0 so the initial layout matches the daily group of controls shown
            // at the end of the constructor.
            _cbFrequency = new ComboBox(ei)
                               {
                                   WidthRequest = ViewUtils.scale(140),
                                   HeightRequest = ViewUtils.scaleHeight(30),
                                   Active = 0
                               };
            _cbFrequency.Changed += HandleChanged;
            vfm.Put(_cbFrequency, ViewUtils.scale(440), ViewUtils.scaleHeight(90));

            _lbTime = new Label(Localization.Language.Translate(15055) + ": ")
                          {
                              WidthRequest = ViewUtils.scale(150),
                              HeightRequest = ViewUtils.scaleHeight(30),
                              Xalign = 0f
                          };
            _lbTime.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(14).ToString()));
            vfm.Put(_lbTime, ViewUtils.scale(290), ViewUtils.scaleHeight(130));
            // Entrada tempo
            _txTime = new Entry("23:00")
                          {
                              WidthRequest = ViewUtils.scale(140),
                              HeightRequest = ViewUtils.scaleHeight(30),
                              Xalign = 1f
                          };
            _txTime.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(14).ToString()));
            vfm.Put(_txTime, ViewUtils.scale(440), ViewUtils.scaleHeight(130));
            // Placed at the same y (130) as _lbTime and _txTime, so only one of the two groups may
            // be visible at a time; HandleChanged enforces this.
            _lbInterval = new Label(Localization.Language.Translate(15050) + ": ")
                              {
                                  WidthRequest = ViewUtils.scale(140),
                                  HeightRequest = ViewUtils.scaleHeight(30),
                                  Xalign = 0f
                              };
            _lbInterval.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(14).ToString()));
            vfm.Put(_lbInterval, ViewUtils.scale(290), ViewUtils.scaleHeight(130));

            // Read with Int32.TryParse only when the repeated frequency is chosen; text that does
            // not parse adds no item.
            _txInterval = new Entry("15")
                              {
                                  WidthRequest = ViewUtils.scale(70),
                                  HeightRequest = ViewUtils.scaleHeight(30),
                                  Xalign = 1f
                              };
            _txInterval.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(14).ToString()));
            vfm.Put(_txInterval, ViewUtils.scale(440), ViewUtils.scaleHeight(130));

            string[] fk = { Localization.Language.Translate(15051),
                                 Localization.Language.Translate(15052),
                                 Localization.Language.Translate(15053)
                             };
            // Index 0 means seconds and 1 means minutes; any other index falls through to hours in
            // both HandleClicked1 and LoadXml.
            _cbInterval = new ComboBox(fk)
                              {
                                  WidthRequest = ViewUtils.scale(70),
                                  HeightRequest = ViewUtils.scaleHeight(30),
                                  Active = 0
                              };
            vfm.Put(_cbInterval, ViewUtils.scale(510), ViewUtils.scaleHeight(130));

            _checks = new Label(Localization.Language.Translate(10338))
                          {
                              WidthRequest = ViewUtils.scale(250),
                              HeightRequest = ViewUtils.scaleHeight(30),
                              Xalign = 0f
                          };
            _checks.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(14).ToString()));
            vfm.Put(_checks, ViewUtils.scale(290), ViewUtils.scaleHeight(170));

            // The seven day boxes are read in the order Monday to Sunday into indexes 0 to 6, the
            // same order SaveXml writes as mon to sun.
            _ckMon = new CheckButton(Localization.Language.Translate(4017))
                         {
                             WidthRequest = ViewUtils.scale(100),
                             HeightRequest = ViewUtils.scaleHeight(30),
                         };
            vfm.Put(_ckMon, ViewUtils.scale(290), ViewUtils.scaleHeight(200));

            _ckTue = new CheckButton(Localization.Language.Translate(4018))
                         {
                             WidthRequest = ViewUtils.scale(100),
                             HeightRequest = ViewUtils.scaleHeight(30),
                         };
            vfm.Put(_ckTue, ViewUtils.scale(390), ViewUtils.scaleHeight(200));

            _ckWed = new CheckButton(Localization.Language.Translate(4019))
                         {
                             WidthRequest = ViewUtils.scale(100),
                             HeightRequest = ViewUtils.scaleHeight(30),
                         };
            vfm.Put(_ckWed, ViewUtils.scale(490), ViewUtils.scaleHeight(200));

            _ckThu = new CheckButton(Localization.Language.Translate(4020))
                         {
                             WidthRequest = ViewUtils.scale(100),
                             HeightRequest = ViewUtils.scaleHeight(30),
                         };
            vfm.Put(_ckThu, ViewUtils.scale(290), ViewUtils.scaleHeight(230));

            _ckFri = new CheckButton(Localization.Language.Translate(4021))
                         {
                             WidthRequest = ViewUtils.scale(100),
                             HeightRequest = ViewUtils.scaleHeight(30),
                         };
            vfm.Put(_ckFri, ViewUtils.scale(390), ViewUtils.scaleHeight(230));

            _ckSat = new CheckButton(Localization.Language.Translate(4022))
                         {
                             WidthRequest = ViewUtils.scale(100),
                             HeightRequest = ViewUtils.scaleHeight(30),
                         };
            vfm.Put(_ckSat, ViewUtils.scale(490), ViewUtils.scaleHeight(230));

            _ckSun = new CheckButton(Localization.Language.Translate(4023))
                         {
                             WidthRequest = ViewUtils.scale(100),
                             HeightRequest = ViewUtils.scaleHeight(30),
                         };
            vfm.Put(_ckSun, ViewUtils.scale(290), ViewUtils.scaleHeight(260));
            // Lista de Scripts
            var a = new ScriptAdapter(_data);
            // Filled once with an adapter over _data; later additions and removals go through
            // _list itself.
            _list = new ListViewWT
                        {
                            WidthRequest = ViewUtils.scale(250),
                            HeightRequest = ViewUtils.scaleHeight(320)
                        };                        
            _list.Fill(a);
            vfm.Put(_list, ViewUtils.scale(20), ViewUtils.scaleHeight(20));
            // BOTAO ADD
            var add = new Button
                          {
                              WidthRequest = ViewUtils.scale(40),
                              HeightRequest = ViewUtils.scaleHeight(40)
                          };            
            add.Clicked += HandleClicked1;
            // The Pixbuf is loaded and scaled to 32 by 32 scaled units, keeping the aspect ratio;
            // a missing file makes construction fail here.
            var img1 = new Image(new Pixbuf(_iconPath + System.IO.Path.DirectorySeparatorChar + "add.png", ViewUtils.scale(32), ViewUtils.scaleHeight(32), true));
            add.Add(img1);
            vfm.Put(add, ViewUtils.scale(20), ViewUtils.scaleHeight(350));
            // BOTÃO DELETE
            var del = new Button
                          {
                              WidthRequest = ViewUtils.scale(40),
                              HeightRequest = ViewUtils.scaleHeight(40)
                          };            
            var img2 = new Image(new Pixbuf(_iconPath + System.IO.Path.DirectorySeparatorChar + "delete_r.png", ViewUtils.scale(32), ViewUtils.scaleHeight(32), true));
            del.Add(img2);
            del.Clicked += HandleClicked2;
            vfm.Put(del, ViewUtils.scale(70), ViewUtils.scaleHeight(350));
            // BOTAO OK
            var ok = new Button
                         {
                             WidthRequest = ViewUtils.scale(90),
                             HeightRequest = ViewUtils.scaleHeight(40)
                         };
            var labelOk = new Label(Localization.Language.Translate(37))
                              {
                                  Justify = Justification.Center
                              };
            labelOk.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            labelOk.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scaleHeight(14).ToString()));
            ok.Clicked += HandleClicked3;
            ok.Add(labelOk);
            vfm.Put(ok, ViewUtils.scale(490), ViewUtils.scaleHeight(350));

            // These settings give the daily layout: time visible, and the interval and day
            // controls hidden.
            _lbInterval.Visible = false;
            _txInterval.Visible = false;
            _cbInterval.Visible = false;

            _lbTime.Visible = true;
            _txTime.Visible = true;

            _checks.Visible = false;
            _ckMon.Visible = false;
            _ckTue.Visible = false;
            _ckWed.Visible = false;
            _ckThu.Visible = false;
            _ckFri.Visible = false;
            _ckSat.Visible = false;
            _ckSun.Visible = false;

            // TRAYICON
            _trayIcon = new StatusIcon(new Pixbuf(_skinsPath + System.IO.Path.DirectorySeparatorChar + "xdrest.ico")) {Visible = true};
            // The popup menu is rebuilt on every request, so the handlers attached inside
            // OnTrayIconPopup belong to a fresh menu each time.
            _trayIcon.PopupMenu += OnTrayIconPopup;
            _trayIcon.Tooltip = "XDRest";
            // Runs last because it adds items through _list, which must already exist.
            LoadXml();
        }

        #endregion

        #region Eventos

        /// <summary>
        /// Hiding keeps the window and its state alive so the tray menu can show it again; changes
        /// are already saved by the add and delete handlers.
        /// </summary>
        private void HandleClicked3(object sender, EventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// Removes the selected item and at once rewrites config.xml, keeping the file in step with
        /// the list.
        /// </summary>
        private void HandleClicked2(object sender, EventArgs e)
        {
            // An empty list or no selection returns before anything is removed or saved.
            if (_list.Adapter.Data.Count <= 0) return;
            var s = (ScriptItemWT) _list.Selected;
            if (s == null) return;
            _list.Remove(s);
            SaveXml();            
        }

        /// <summary>
        /// Builds a TimedScriptBE from the form according to the frequency combo, adds it to the
        /// list and saves. A missing script path or an unreadable time returns early without
        /// saving.
        /// </summary>
        private void HandleClicked1(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_txScript.Text)) return;            
            int j;
            // Same positional parse as in LoadXml: "23:00" yields hour 23 and minute 0. Text
            // shorter than five characters returns as unreadable.
            if (_txTime.Text.Length < 5 || !Int32.TryParse(_txTime.Text.Substring(0, 2), out j))
            {
                return;
            }            
            int m;
            if (!Int32.TryParse(_txTime.Text.Substring(3, 2), out m))
            {
                return;
            }
            // Range checks after parsing: "24:00" parses to hour 24 and is rejected here, while
            // "00:59" passes both checks.
            if (j > 23 || j < 0) return;
            if (m < 0 || m > 59) return;
            TimedScriptBE item;
            // Each case uses the same constructor that LoadXml uses for the matching type code.
            // The DateTime carries today's date with the chosen hour and minute.
            switch (_cbFrequency.Active)
            {
                case 0: // Diariamente                    
                    item =
                        new TimedScriptBE(_txScript.Text,
                                          new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, j, m, 0));
                    _list.Add(item);
                    _list.Refresh();
                    break;
                case 1: // Dias certos                                        
                    // A new array is built on every click, so each item owns its own day flags.
                    var days = new[]
                                   {_ckMon.Active, _ckTue.Active, _ckWed.Active, _ckThu.Active, _ckFri.Active, _ckSat.Active, _ckSun.Active};
                    item =
                        new TimedScriptBE(_txScript.Text, days,
                                          new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, j, m, 0));
                    _list.Add(item);
                    _list.Refresh();
                    break;
                case 2: // Repetidamente                    
                    int interval;
                    // If the interval text does not parse, no item is added, yet SaveXml below
                    // still rewrites the file with the unchanged list.
                    if (Int32.TryParse(_txInterval.Text, out interval))
                    {
                        switch (_cbInterval.Active)
                        {
                            case 0: // Segundos
                                item = new TimedScriptBE(_txScript.Text, interval, TimedScriptBE.FrequencyType.Seconds);
                                break;
                            case 1: // Minutos
                                item = new TimedScriptBE(_txScript.Text, interval, TimedScriptBE.FrequencyType.Minutes);
                                break;
                            default: //Horas
                                item = new TimedScriptBE(_txScript.Text, interval, TimedScriptBE.FrequencyType.Hours);
                                break;
                        }
                        _list.Add(item);
                        _list.Refresh();
                    }
                    break;
            }
            SaveXml();
        }

        #endregion

        #region metodos

        /// <summary>
        /// Advances four nodes and returns the value of the node it lands on. With the indented
        /// layout SaveXml writes, four reads from one element's text go through its end tag, the
        /// whitespace node, the next start tag and that element's text. The function depends on
        /// that layout.
        /// </summary>
        private static string NextValue(XmlTextReader reader)
        {
            for (var r = 0; r < 4; r++) reader.Read();
            return reader.Value;
        }

        /// <summary>
        /// Reads config.xml and rebuilds list items from it. It moves through each script by node
        /// position rather than by element name, so it expects exactly the element order SaveXml
        /// writes.
        /// </summary>
        private void LoadXml()
        {
            // The path is relative to the current working directory, the same one SaveXml writes
            // to.
            var reader = new XmlTextReader("config.xml") { XmlResolver = null };
            // One buffer is reused for every specific-days entry; the clone below gives each item
            // its own copy.
            var days = new bool[7];
            try
            {
                while (reader.Read())
                {
                    // The first child of each script, type, is the only element this loop stops on
                    // at depth 2, because the reads below consume the remaining children. After
                    // frequency, the next nodes are end tags and whitespace, which the loop skips.
                    if (reader.NodeType != XmlNodeType.Element || reader.Depth != 2) continue;
                    // Steps into the text of type. Convert.ToInt32 throws on non-numeric text, and
                    // that exception ends the whole load through the catch below.
                    reader.Read();
                    var type = Convert.ToInt32(reader.Value);
                    var path = NextValue(reader);
                    var time = NextValue(reader);
                    // The seven day values exist in the file only for type 1, matching SaveXml,
                    // which writes them only for SpecificDays. Reading them for any other type
                    // would shift every later value.
                    if (type == 1)
                    {
                        for (var d = 0; d < days.Length; d++)
                        {
                            days[d] = Convert.ToBoolean(NextValue(reader));
                        }
                    }
                    var unit = Convert.ToInt32(NextValue(reader));
                    var frequency = NextValue(reader);

                    // Each of these checks skips only the current entry; the reader has already
                    // been moved past its values, so the next script is still read in step. The
                    // time must be valid for every type, including repeated entries, which do not
                    // use it.
                    if (string.IsNullOrEmpty(path)) continue;
                    int h;
                    if (!Int32.TryParse(time.Substring(0, 2), out h)) continue;
                    int m;
                    if (!Int32.TryParse(time.Substring(3, 2), out m)) continue;
                    if (h > 23 || h < 0) continue;
                    if (m < 0 || m > 59) continue;

                    TimedScriptBE item;
                    // Any type code other than 0, 1 or 2 adds nothing, and the loop goes on to the
                    // next script.
                    switch (type)
                    {
                        case 0: // Diariamente
                            item = new TimedScriptBE(path,
                                                     new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, h, m, 0));
                            _list.Add(item);
                            _list.Refresh();
                            break;
                        case 1: // Dias certos
                            // Without the clone, every specific-days item would share the buffer
                            // and end up with the day flags of the last such entry read.
                            item = new TimedScriptBE(path, (bool[]) days.Clone(),
                                                     new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, h, m, 0));
                            _list.Add(item);
                            _list.Refresh();
                            break;
                        case 2: // Repetidamente
                            int interval;
                            if (Int32.TryParse(frequency, out interval))
                            {
                                switch (unit)
                                {
                                    case 0: // Segundos
                                        item = new TimedScriptBE(path, interval, TimedScriptBE.FrequencyType.Seconds);
                                        break;
                                    case 1: // Minutos
                                        item = new TimedScriptBE(path, interval, TimedScriptBE.FrequencyType.Minutes);
                                        break;
                                    default: //Horas
                                        item = new TimedScriptBE(path, interval, TimedScriptBE.FrequencyType.Hours);
                                        break;
                                }
                                _list.Add(item);
                                _list.Refresh();
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any exception ends the read early, and the items added before it stay in the list. A
            // missing config.xml simply leaves the list empty.
            reader.Close();
        }

        /// <summary>
        /// Rewrites config.xml from the list's current data, one script element per item. The
        /// element order here is what LoadXml's positional reads depend on.
        /// </summary>
        private void SaveXml()
        {
            // Indented formatting inserts the whitespace nodes that NextValue counts in its four
            // reads per value.
            var writer = new XmlTextWriter("config.xml", System.Text.Encoding.UTF8)
                             {
                                 Formatting = Formatting.Indented
                             };
            // The root sits at depth 0 and each script at depth 1, which places their children at
            // depth 2, the depth LoadXml looks for.
            writer.WriteStartElement("scripts");
            foreach (TimedScriptBE ts in _list.Adapter.Data)
            {
                writer.WriteStartElement("script");
                writer.WriteElementString("type", ((int) ts.Type).ToString());
                writer.WriteElementString("path", ts.Path);
                // Written as HH:mm in any culture, since LoadXml reads it back by character
                // position: two-digit hours, a separator, and two-digit minutes.
                writer.WriteElementString("time", ts.RunAtTime.ToString("HH':'mm"));
                // Only specific-days items get the seven day elements. bool.ToString writes True
                // or False, which Convert.ToBoolean reads back.
                if (ts.Type == TimedScriptBE.RunType.SpecificDays)
                {
                    writer.WriteElementString("mon", ts.RunOnDay[0].ToString());
                    writer.WriteElementString("tue", ts.RunOnDay[1].ToString());
                    writer.WriteElementString("wed", ts.RunOnDay[2].ToString());
                    writer.WriteElementString("thu", ts.RunOnDay[3].ToString());
                    writer.WriteElementString("fri", ts.RunOnDay[4].ToString());
                    writer.WriteElementString("sat", ts.RunOnDay[5].ToString());
                    writer.WriteElementString("sun", ts.RunOnDay[6].ToString());
                }                
                // Both values are written for every type, because LoadXml always reads them as the
                // last two values of each script.
                writer.WriteElementString("frequencyunit", ((int) ts.FrequencyUnits).ToString());
                writer.WriteElementString("frequency", ts.Frequency.ToString());
                writer.WriteEndElement();                
            }
            // Writes an explicit closing tag for the root, even when the list is empty.
            writer.WriteFullEndElement();
            writer.Close();
        }

        /// <summary>
        /// Opens a modal file chooser that starts in the scripts folder two levels above the
        /// working directory, and copies the chosen path into the script entry.
        /// </summary>
        private void HandleClicked(object sender, EventArgs e)
        {
            var fd = new FileChooserDialog("Choose the file to open", this, FileChooserAction.Open, "Cancel", ResponseType.Cancel, "Open", ResponseType.Accept)
                         {
                             Modal = true,
                             TransientFor = this
                         };
            // The path is built relative to the working directory, as are the image folders in the
            // constructor.
            fd.SetCurrentFolder(System.IO.Path.GetFullPath(".." + System.IO.Path.DirectorySeparatorChar + ".." + System.IO.Path.DirectorySeparatorChar + "scripts"));
            // Cancel leaves the entry unchanged, and the dialog is destroyed in both cases.
            if (fd.Run() == (int) ResponseType.Accept) _txScript.Text = fd.Filename;
            fd.Destroy();
        }

        /// <summary>
        /// Switches which controls are visible for the chosen frequency. Only the visibility
        /// changes; the values typed into hidden controls are kept.
        /// </summary>
        private void HandleChanged(object sender, EventArgs e)
        {
            // Index 0 shows only the time, 1 shows the time and the day boxes, and 2 shows only
            // the interval entry and its unit combo.
            switch ((_cbFrequency.Active))
            {
                case 0: // Diariamente                    
                    _lbInterval.Visible = false;
                    _txInterval.Visible = false;
                    _cbInterval.Visible = false;
                    _lbTime.Visible = true;
                    _txTime.Visible = true;
                    _checks.Visible = false;
                    _ckMon.Visible = false;
                    _ckTue.Visible = false;
                    _ckWed.Visible = false;
                    _ckThu.Visible = false;
                    _ckFri.Visible = false;
                    _ckSat.Visible = false;
                    _ckSun.Visible = false;
                    break;
                case 1: // Dias certos
                    _lbInterval.Visible = false;
                    _txInterval.Visible = false;
                    _cbInterval.Visible = false;
                    _lbTime.Visible = true;
                    _txTime.Visible = true;
                    _checks.Visible = true;
                    _ckMon.Visible = true;
                    _ckTue.Visible = true;
                    _ckWed.Visible = true;
                    _ckThu.Visible = true;
                    _ckFri.Visible = true;
                    _ckSat.Visible = true;
                    _ckSun.Visible = true;
                    break;
                case 2: // Repetidamente
                    _lbInterval.Visible = true;
                    _txInterval.Visible = true;
                    _cbInterval.Visible = true;
                    _lbTime.Visible = false;
                    _txTime.Visible = false;
                    _checks.Visible = false;
                    _ckMon.Visible = false;
                    _ckTue.Visible = false;
                    _ckWed.Visible = false;
                    _ckThu.Visible = false;
                    _ckFri.Visible = false;
                    _ckSat.Visible = false;
                    _ckSun.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Closing the window destroys it rather than hiding it, unlike the OK button.
        /// </summary>
        private void SysTrayConfigDG_Delete(object sender, DeleteEventArgs args)
        {
            Destroy();
        }

        #endregion

        /// <summary>
        /// Builds and pops up a two-item menu on each tray request: one item quits, and Config
        /// shows the window again.
        /// </summary>
        private void OnTrayIconPopup(object o, EventArgs args)
        {
            var popupMenu = new Menu();
            var type = new ImageMenuItem(Localization.Language.Translate(37));
            var img = new Image(Stock.Quit, IconSize.Menu);
            type.Image = img;
            popupMenu.Add(type);
            type.Activated += (e, g) =>
                                  {
                                      // Any error from Dispose is swallowed so that
                                      // Application.Quit always runs.
                                      try{RalnoRa.Framework.DataOperationsManager.Dispose();}catch{}                                      
                                      Application.Quit();                                      
                                      _trayIcon = null;
                                      return;
                                  };      
            var type1 = new ImageMenuItem("Config");
            var img1 = new Image(Stock.Open,IconSize.Menu);
            type1.Image = img1;
            popupMenu.Add(type1);
            // ShowAll makes every child visible, including the interval and day controls. The
            // lines after it therefore restore the daily layout, the same set HandleChanged
            // applies for index 0.
            type1.Activated += (e, g) =>
                                   {
                                       ShowAll();
                                       _lbInterval.Visible = false;
                                       _txInterval.Visible = false;
                                       _cbInterval.Visible = false;
                                       _lbTime.Visible = true;
                                       _txTime.Visible = true;
                                       _checks.Visible = false;
                                       _ckMon.Visible = false;
                                       _ckTue.Visible = false;
                                       _ckWed.Visible = false;
                                       _ckThu.Visible = false;
                                       _ckFri.Visible = false;
                                       _ckSat.Visible = false;
                                       _ckSun.Visible = false;
                                   };
            // ShowAll is needed because the menu items were added after the menu was created and
            // are not shown until then.
            popupMenu.ShowAll();            
            popupMenu.Popup();
        }
    }
}
