/*
 * Contains a typed view model base whose CheckModelEdition asks DataOperationsManager whether an
 * entity of type T with a given key is being edited elsewhere. The answer arrives on the message's
 * ResponseReceived event. A true status marks the view model as being edited and shows an
 * information message. The file also defines the arguments for requests to close a view, and a
 * single static slot for a cache-permission delegate.
 */
using System;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Passers on requests to close the view to registered listeners.
    /// </summary>
    public class ViewClosureRequestEventArgs : EventArgs
    {
        string _viewId;
        public ViewClosureRequestEventArgs(String viewId)
        {
            // Handled starts as true, so a listener must set it to false to report otherwise.
            Handled = true;
            this._viewId = viewId;
        }

        public Boolean Handled { get; set; }

        public String ViewId { get { return _viewId; } }
    }

    public delegate void ViewClosureRequestEventHandler(Object sender, ViewClosureRequestEventArgs e);


    /// <summary>
    /// Implements a strongly typed view model base for the entity.
    /// </summary>
    /// <typeparam name="T">The type of the entity.</typeparam>
    public abstract class ViewModelBase<T> : ViewModelBase
    {
        /// <summary>
        /// The type of the view model.
        /// </summary>
        public Type ViewModelType
        {
            // GetType returns the runtime type, so a subclass reports its own type rather than
            // ViewModelBase<T>.
            get { return this.GetType(); }
        }

        public abstract T Model { get; }

        public abstract PresenterBase<T> Presenter { get; }

        #region Messaging Members

        /// <summary>
        /// Keeps the latest check message so its handler can be unhooked when a new check starts or
        /// on Dispose.
        /// </summary>
        private EntityCheckMessage _entityCheckMessage;

        public void CheckModelEdition(object keyId)
        {
            #region Unbind and Discard Previous Responses

            // Unhooking the previous message first means a late reply to an earlier check never
            // reaches ResponseReceived; only the newest check's answer is handled.
            if (_entityCheckMessage != null)
                _entityCheckMessage.ResponseReceived -= EntityCheckMessage_ResponseReceived;
            #endregion
            #region Rebind and build new responses
            _entityCheckMessage = new EntityCheckMessage();
            _entityCheckMessage.EntityType = typeof(T);
            _entityCheckMessage.EntityKey = keyId;
            _entityCheckMessage.RequiresResponse = true;
            // The handler is attached before the message is sent, so a response raised
            // synchronously inside OnCheckEntityEdition is still received.
            _entityCheckMessage.ResponseReceived += EntityCheckMessage_ResponseReceived;
            DataOperationsManager.OnCheckEntityEdition(_entityCheckMessage);

            #endregion
        }

        void EntityCheckMessage_ResponseReceived(object sender, ResponseReceivedEventArgs e)
        {
            this.ResponseReceived(e);
        }
        public virtual void ResponseReceived(ResponseReceivedEventArgs e)
        {
            // A false status changes nothing. In this class IsBeingEdited is only ever set to
            // true, never cleared.
            if (e.Status)
            {
                IsBeingEdited = true;
                // When a response message exists, the text ends with the responding server's
                // terminal id; when it is missing, a fixed generic text is shown instead.
                if (e.ResponseMessage != null)
                {
                    MessageDispatcher.ViewMessage(
                        ViewMessageImage.Information,
                        Language.Translate(36140),
                        Language.Translate(36141) +
                        e.ResponseMessage.ServerIdentity.TerminalId);
                    // After a reply that carries a check message, the handler is unhooked from
                    // that message so it reacts once. A later Dispose unhooking it again is
                    // harmless.
                    if (e.ResponseMessage is EntityCheckMessage checkMessage)
                    {
                        checkMessage.ResponseReceived -= EntityCheckMessage_ResponseReceived;
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(
                        ViewMessageImage.Information,
                        Language.Translate(36140),
                        Language.Translate(36142));
                }
            }
        }
        /// <summary>
        /// Because this uses new, it hides the base Dispose. It runs only when called through a
        /// ViewModelBase&lt;T&gt; or subclass reference; a call through a ViewModelBase reference
        /// runs only the base method.
        /// </summary>
        public new void Dispose()
        {
            if (_entityCheckMessage != null)
            {
                _entityCheckMessage.ResponseReceived -= EntityCheckMessage_ResponseReceived;
                _entityCheckMessage = null;
            }
            base.Dispose();
        }
        #endregion

    }

    /// <summary>
    /// AllowCacheST holds one process-wide delegate in a public field. It is null until assigned,
    /// and each assignment replaces the previous delegate.
    /// </summary>
    public delegate Boolean AllowCacheDelegate(ViewModelBase viewModelBase);

    public static class AllowCacheST
    {
        public static AllowCacheDelegate AllowCacheDelegate;
    }
}
