/*
 * Event data for an import request: the message text, whether a cancel button is shown, a
 * TypePreloader and an optional cancel callback, all set after construction.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    public class ImportRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Texto que aparece en el mensaje de pantalla
        /// </summary>
        public string MessageDisplay { get; set; }

        public bool IsCancelButtonVisible { get; set; }

        #region Constructors
        public ImportRequestEventArgs()
        {
        }

        public TypePreloader TypePreloader { get; set; }

        public Action ProcessCancel { get; set; }


        #endregion

    }
}
