/*
 * Backs a network map of terminals: the constructor loads every terminal, the local terminal by
 * its configured id, and the available-server collection from the sync connection, then subscribes
 * to that collection's changes. Each add or remove records the affected terminal id and whether it
 * was an add, then invokes RequestAvailableServers so the view can react. The view picks a
 * terminal with SetServerIdentifier, which resolves it through GetServer; the menu's send-message
 * and kill buttons act on that selection and refuse when it is the local terminal or nothing is
 * selected, and kill also requires an admin user. Both actions go out through the data-sync client
 * as deliverable messages addressed to one server.
 */
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace RalnoRa.GC.Core.ViewModel
{
    public class NetworkMapViewModel : ViewModelBase<TerminalBE>
    {
        /// <summary>
        /// Invoked with this view model as sender after every collection change; it is a plain
        /// field with no null check at the call, so when unset the call throws and the handler's
        /// catch swallows it.
        /// </summary>
        public EventHandler<EventArgs> RequestAvailableServers;

        TerminalPresenter _presenter = new TerminalPresenter();
        UserPresenter _presenterUser = new UserPresenter();

        private MenuGroups _menu;
        private List<TerminalBE> _allTerminals;

        /// <summary>
        /// TerminalId of the last server added to or removed from AvailableServers; read it
        /// together with ServerAdd to know which happened.
        /// </summary>
        public int AvailableServersChangedIP { get { return availableServersChangedIP; } }
        public bool ServerAdd { get { return serverAdd; } }

        private TerminalBE _myTerminal;
        private ObservableCollection<ServerIdentifier> _availableServers;
        private ServerIdentifier _selectServer;
        private int availableServersChangedIP;
        private bool serverAdd;

        public NetworkMapViewModel()
        {
            AllowMultipleInstances = true;
            // The result is cast to List<TerminalBE>, so GetAll must return that exact collection
            // type or the constructor throws.
            _allTerminals = (List<TerminalBE>)((PresenterBase)_presenter).GetAll(false);
            // GetServer reads _myTerminal.Id, so this lookup must yield a terminal for the
            // configured id before any send or kill.
            _myTerminal = _presenter.GetTerminal(IniFile.Terminal);
            LoadAvailableServers();
        }

        ~NetworkMapViewModel()
        {
            RequestAvailableServers = null;
        }

        public List<TerminalBE> AllTerminals
        {
            get { return _allTerminals; }
            set { _allTerminals = value; RaisePropertyChanged("AllTerminals"); }
        }

        public TerminalBE MyTerminal
        {
            get { return _myTerminal; }
            set { _myTerminal = value; RaisePropertyChanged("MyTerminal"); }
        }

        public ObservableCollection<ServerIdentifier> AvailableServers
        {
            get { return _availableServers; }
        }

        private void LoadAvailableServers()
        {
            // The cast requires the connection to expose an ObservableCollection; when it exposes
            // null, nothing is subscribed and AvailableServers stays null, a case GetServer checks
            // for.
            _availableServers = (ObservableCollection<ServerIdentifier>)NetworkSyncUtils.Connection.AvailableServers;
            if (_availableServers != null)
            {
                _availableServers.CollectionChanged += new NotifyCollectionChangedEventHandler(_availableServers_CollectionChanged);
            }
        }

        void _availableServers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                ServerIdentifier _id;
                // Only the first old or new item is recorded, so a change covering several servers
                // reports just one; Replace, Move and Reset leave both fields untouched but still
                // invoke RequestAvailableServers. Example: removing the server of terminal 7 sets
                // availableServersChangedIP to 7 and serverAdd to false.
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    _id = (ServerIdentifier)e.OldItems[0];
                    availableServersChangedIP = _id.TerminalId;
                    serverAdd = false;
                }
                else if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    _id = (ServerIdentifier)e.NewItems[0];
                    availableServersChangedIP = _id.TerminalId;
                    serverAdd = true;
                }

                RequestAvailableServers(this, new EventArgs());
            }
            catch { }
        }

        /// <summary>
        /// GetServer never returns null, so after any id the selection holds an identifier, empty
        /// if the id matched nothing.
        /// </summary>
        public void SetServerIdentifier(int id)
        {
            _selectServer = GetServer(id);
            RaisePropertyChanged("SelectServer");
        }
        private void KillServer(int id)
        {
            ServerIdentifier serverIdentifier = GetServer(id);
            // The kill message uses DeathType.NoSync and is delivered to the single server
            // resolved for the id.
            RalnoRa.Utils.DataSync.DefaultClient.SendIndividualMessage(serverIdentifier, new KillYourselfMessage() { DeathType = DeathType.NoSync }.MakeDeliverable(), false);
        }

        private void SendMessage(int id)
        {
            ServerIdentifier si = GetServer(id);
            // Read-only sender line built from the current user's name and this terminal's
            // description.
            RequestItem<string> dat = new RequestItem<string>(Language.Translate(40564) + " ", string.Format("{0} ({1})", Framework.SystemSettings.CurrentUser.Name, IniFile.TerminalConfiguration.Description)) { CaptionPosition = LabelPosition.Left, AllowEdit = false };
            // Pre-fills the subject with the target terminal's description; it throws if
            // GlobalListTerminals has no terminal with that id.
            RequestItem<string> sub = new RequestItem<string>(Language.Translate(40563) + " ", GlobalVars.GlobalListTerminals.FirstOrDefault(t => t.Id == si.TerminalId).Description) { CaptionPosition = LabelPosition.Left, IsRequired = true };

            // Each option pairs the enum's int value (Item1, the stored value) with its name
            // (Item2, the display text). The default is Info.
            List<Tuple<int, string>> valsSev = new List<Tuple<int, string>>();
            foreach (ChatSeverity item in Enum.GetValues(typeof(ChatSeverity)))
            {
                valsSev.Add(new Tuple<int, string>((int)item, item.ToString()));
            }
            RequestItemOptions sev = new RequestItemOptions(Language.Translate(30562) + " ", ChatSeverity.Info, valsSev, "Item2", "Item1") { CaptionPosition = LabelPosition.Left };
            RequestItem<string> txt = new RequestItem<string>(Language.Translate(37953) + " ", "") { CaptionPosition = LabelPosition.Left, ItemSize = DataRequestItemHeight.X2, IsRequired = true };

            // RequestData shows the four fields and returns true only when the user confirms; a
            // cancel sends nothing.
            if (MessageDispatcher.RequestData(Language.Translate(8503), dat, sub, sev, txt))
            {
                // The chosen option's value is the enum's int, cast back here to ChatSeverity.
                ChatSeverity chatSeverity = (ChatSeverity)sev.Value;
                string str = txt.Value;

                RalnoRa.Utils.DataSync.DefaultClient.SendIndividualMessage(si, new ChatMessage() { ChatSeverity = chatSeverity, ChatText = str }.MakeDeliverable(), false);
            }
        }

        #region Private Methods
        /// <summary>
        /// The local terminal is built from the ini settings and the current user rather than
        /// searched in AvailableServers; a remote terminal is matched by TerminalId, and when
        /// nothing matches a new empty ServerIdentifier is returned.
        /// </summary>
        private ServerIdentifier GetServer(int id)
        {
            ServerIdentifier serverIdentifier = new ServerIdentifier();
            if (_myTerminal.Id == id)
            {
                serverIdentifier.DatabaseName = IniFile.DbName;
                serverIdentifier.TerminalId = IniFile.Terminal;
                serverIdentifier.User = _presenterUser.GetUser(Framework.SystemSettings.CurrentUser.Id).Name;
                return serverIdentifier;
            }
            if (AvailableServers != null)
            {
                foreach (ServerIdentifier _si in AvailableServers)
                {
                    if (_si.TerminalId == id)
                    {
                        serverIdentifier = _si;
                        // A UserId of 0 means no user lookup, so User keeps whatever value the
                        // server item already carries.
                        if (_si.UserId != 0)
                        {
                            serverIdentifier.User = _presenterUser.GetUser(_si.UserId).Name;
                        }
                        return serverIdentifier;
                    }
                }
            }

            return serverIdentifier;
        }

        #endregion

        public ServerIdentifier SelectServer
        {
            get { return _selectServer; }
        }

        #region BaseOverride

        public override TerminalBE Model
        {
            get { return null; }
        }

        public override PresenterBase<TerminalBE> Presenter
        {
            get { return _presenter; }
        }

        public override Type ModelType
        {
            get
            {
                return typeof(TerminalBE);
            }
        }

        public override string Title
        {
            get
            {
                return Language.Translate(31091);
            }
        }

        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null) { CreateMenu(); }
                return _menu;
            }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        public override PresenterBase BasePresenter
        {
            get
            {
                return null;
            }
        }

        public override object BaseModel
        {
            get
            {
                return typeof(TerminalBE);
            }
        }

        /// <summary>
        /// The sync group holds send-message and kill, and it sits beside the inner exit group
        /// inside the outer exit group, which is the only top-level item.
        /// </summary>
        private void CreateMenu()
        {
            _menu = new MenuGroups();
            _menu.Caption = Title;
            MenuGroup syncGroup = new MenuGroup("SyncGroup", Language.Translate(10460));
            // The button takes the CommandParameter overload of SendMessage, which validates the
            // selection before calling the int overload.
            syncGroup.Items.Add(CreateMenuButton("sendMsg", Language.Translate(8503), "sendMsg",
                "16x16/mail-arrow_right.png", "32x32/mail-arrow_right.png", SendMessage));
            syncGroup.Items.Add(CreateMenuButton("kill", Language.Translate(40565), "kill",
                "16x16/cancel.png", "32x32/cancel.png", Kill));

            MenuGroup exitGroup = new MenuGroup("ExitGroup", Language.Translate(35558));
            MenuGroup exitGroup2 = new MenuGroup("ExitGroup2", Language.Translate(35558));

            exitGroup2.Items.Add(CreateMenuButton("exit", "", "cancel",
                "16x16/close_window.png", "32x32/close_window.png", Cancel));

            exitGroup.Items.Add(syncGroup);
            exitGroup.Items.Add(exitGroup2);

            _menu.Items.Add(exitGroup);
        }

        private void SendMessage(CommandParameter param)
        {
            // The local-terminal check comes first so a message to oneself is refused; a selection
            // with a positive TerminalId is sent, and any other case, including no selection,
            // shows the nothing-selected notice.
            if (SelectServer is object && SelectServer.TerminalId == IniFile.Terminal)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(8503), Language.Translate(40567));
                return;
            }

            if (SelectServer is object && SelectServer.TerminalId > 0)
            {
                SendMessage(SelectServer.TerminalId);
                return;
            }
            MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(8503), Language.Translate(40566));
        }

        private void Kill(CommandParameter param)
        {
            // The admin check runs before the selection checks, so a non-admin gets this notice
            // even with nothing selected.
            if (!Framework.SystemSettings.CurrentUser.IsAdmin)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(8503), Language.Translate(40568));
                return;
            }
            if (SelectServer is object && SelectServer.TerminalId == IniFile.Terminal)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(40565), Language.Translate(40567));
                return;
            }

            // As in SendMessage, only a positive TerminalId that is not the local terminal reaches
            // KillServer.
            if (SelectServer is object && SelectServer.TerminalId > 0)
            {
                KillServer(SelectServer.TerminalId);
                return;
            }
            MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(40565), Language.Translate(40566));
        }

        private void Cancel(CommandParameter param)
        {
            CloseView(null);
        }

        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }

        #endregion
    }
}
