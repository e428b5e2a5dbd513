/*
 * Nested event types for the item view model: cancellable attribute-element request data and a
 * string-returning error-check delegate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlTypes;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Resources;
using RalnoRa.Utils;
using Column = RalnoRa.Framework.Column;
using DataTable = System.Data.DataTable;

namespace RalnoRa.GC.Core.ViewModel
{
	/// <summary>
	/// Viewmodel who controls an ItemBE entity
	/// </summary>
	public partial class ItemViewModel : EntityViewModel<ItemBE>, IDataErrorInfo, ISubscriber, IExtendableScriptEnabled
	{
        /// <summary>
        /// Inherits Cancel from CancelEventArgs, so a handler can set it to stop the request.
        /// </summary>
        public class ItemAttributeElementRequestEventArgs : CancelEventArgs
        {
            /// <summary>
            /// Item do request
            /// </summary>
            public ItemBE Item { get; set; }

            public List<ItemAttributeElement> Details { get; set; }
        }

        /// <summary>
        /// Handlers return a string rather than void, so the caller receives a value back.
        /// </summary>
        public delegate string CheckUIErrorsEventHandler(object sender, EventArgs e);
    }
}
