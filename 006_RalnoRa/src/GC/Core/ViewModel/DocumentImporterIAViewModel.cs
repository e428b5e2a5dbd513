/*
 * Connects a document-import session to a remote upload page through DocumentImporterManager:
 * SetupCommunicationChannelAsync gets a channel id from the manager, asks it to create the
 * channel, then publishes a URL made of the upload base plus that id. Manager events drive the
 * rest: a successful Connected message for the current channel sets ConnectedToChannel and raises
 * RequestCloseQRCodeView, and a close request closes the channel through the manager. Dispose
 * unsubscribes both handlers and clears the manager reference, so channel calls need to happen
 * before it.
 */
using System;
using System.Threading.Tasks;
using RalnoRa.Business;
using RalnoRa.Entities.IAInvoiceImporter;
using RalnoRa.Framework;
using RalnoRa.GC.Printing;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using MessageType = RalnoRa.Entities.IAInvoiceImporter.MessageType;

namespace RalnoRa.GC.Core.ViewModel
{
    public class DocumentImporterIAViewModel : ViewModelBase
    {

        public EventHandler<EventArgs> RequestCloseQRCodeView { get; set; }
        public string ChannelId => _channelCommunicationId;
        public string ChannelCommunicationlUrl => _channelCommunicationUrl;

        private readonly string _urlPWA = GlobalVars.SpecialSettings.DocumentImporterIATestMode ? @"https://docimport-preview.example/upload/" : @"https://docimport.example/upload/";

        private string _channelCommunicationId;      
        private string _channelCommunicationUrl = string.Empty;
        private DocumentImporterManager _documentImporterManager;
        private bool _disposedValue;
        public DocumentImporterIAViewModel(DocumentImporterManager documentImporterManager)
        {
            _documentImporterManager = documentImporterManager;
            // Both handlers are detached again in UnsubscribeEvents during Dispose.
            _documentImporterManager.RequestCloseChannelConnection += RequestCloseChannelCommunication;
            _documentImporterManager.OnReceiveMessage += OnReceiveMessage;
        }
        public override Type ModelType
        { get { return typeof(DocumentImporterIAViewModel); } }

        public override string Title
        {
            get
            {
                return Language.Translate(46804).ToString();
            }
        }

        public override MenuGroups Menu
        {
            get { return null; }
        }

        public override PresenterBase BasePresenter
        {
            get { return null; }
        }

        public override object BaseModel
        {
            get { return null; }
        }

        public PresenterBase Presenter
        {
            get { return null; }
        }

        public bool ConnectedToChannel { get; private set; }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        /// <summary>
        /// The token source is cancelled on every path (id failure, success, exception), so the
        /// caller's token signals that setup has ended rather than only an error.
        /// </summary>
        public async Task SetupCommunicationChannelAsync(System.Threading.CancellationTokenSource cts)
        {
            try
            {
                Response<WebSocketChannel> responseChannelId = await _documentImporterManager.GenerateChannelIdAsync(cts);
                // A failed response, missing Data, or a blank id all count as failure; no channel
                // creation is attempted.
                if (responseChannelId.Success == false || string.IsNullOrWhiteSpace(responseChannelId.Data?.ChannelId))
                {
                    cts.Cancel();
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32290), Language.Translate(46924));
                    return;
                }

                // The id is kept before creation, so it stays set even when creation fails and the
                // URL stays empty.
                _channelCommunicationId = responseChannelId.Data.ChannelId;

                // On failure the error is shown but execution still reaches the cancel and the URL
                // change notice below, with the URL unchanged.
                if (await CreateCommunicationChannelAsync() == false)
                {
                    cts.Cancel();
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32290), Language.Translate(46924));
                }
                cts.Cancel();
                RaisePropertyChanged(nameof(ChannelCommunicationlUrl));
            }
            catch (Exception)
            {
                cts.Cancel();
                throw;
            }
        }

        private async Task<bool> CreateCommunicationChannelAsync()
        {
            if (await _documentImporterManager.CreateCommunicationChannelAsync(_channelCommunicationId) == false)
            {
                return false;
            }

            _channelCommunicationUrl = _urlPWA + _channelCommunicationId;
            return true;
        }

        /// <summary>
        /// Never throws: any exception from closing is logged and reported as false.
        /// </summary>
        public async Task<bool> CloseChannelCommunication()
        {
            try
            {
                return await CloseChannelAsync();
            }
            catch (Exception exception)
            {
                Log.Write(exception);
                return false;
            }
        }

        /// <summary>
        /// Event handler from the manager; as async void it relies on CloseChannelCommunication to
        /// catch errors.
        /// </summary>
        public async void RequestCloseChannelCommunication(object sender, EventArgs eventArgs)
        {
            await CloseChannelCommunication();
        }

        private async Task<bool> CloseChannelAsync()
        {
            // An empty id means no open channel, so closing counts as done; after a successful
            // close the id is cleared, making a second call return true without contacting the
            // manager.
            if (string.IsNullOrEmpty(_channelCommunicationId))
            { return true; }

            // The id is cleared only when the manager reports success, so a failed close leaves it
            // for a retry.
            if (await _documentImporterManager.CloseCommunicationChannelAsync(_channelCommunicationId, MessageSource.Server))
            { 
                _channelCommunicationId = string.Empty;
                return true;
            }

            return false;
        }

        private void OnReceiveMessage(string channelId, NotifyChannelMessageResponse messageResponse)
        {
            if (messageResponse == null)
                return;

            // Failed messages, other message types, and messages for another channel id are
            // ignored.
            if (messageResponse.Success && messageResponse.Type == MessageType.Connected && channelId == _channelCommunicationId)
            {
                ConnectedToChannel = true;
                RequestCloseQRCodeView?.Invoke(null, EventArgs.Empty);
            }
        }

        private void UnsubscribeEvents()
        {
            _documentImporterManager.RequestCloseChannelConnection -= RequestCloseChannelCommunication;
            _documentImporterManager.OnReceiveMessage -= OnReceiveMessage;
        }

        /// <summary>
        /// The flag is set first so repeated calls do nothing; with disposing false the handlers
        /// stay attached.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                _disposedValue = true;

                if (disposing)
                {
                    UnsubscribeEvents();
                    _documentImporterManager = null;
                }
            }
        }

        /// <summary>
        /// Base cleanup runs before this class detaches its handlers, then finalization is
        /// suppressed.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
