/*
 * Carries a DocumentImportPreviewViewModel to the handler of an import preview request and lets
 * that handler answer through Result.
 */
using System;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using RalnoRa.Entities;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Argumento para el evento request del documento
    /// </summary>
    public class DocumentImportPreviewEventArgs : EventArgs
    {
        /// <summary>
        /// Set by the handler; it stays false unless a handler changes it.
        /// </summary>
        public bool Result { get; set; }

        public DocumentImportPreviewViewModel ViewModel { get; private set; }

        #region Constructors
        public DocumentImportPreviewEventArgs(DocumentImportPreviewViewModel viewModel) : base()
        {
            this.ViewModel = viewModel;
        }


        #endregion

    }
}
