/*
 * EventArgs subclass carrying one free-text description of an operation for event handlers.
 */
using System;

namespace RalnoRa.Business
{
    public class DropboxOperationArgs : EventArgs
    {
        /// <summary>
        /// Null until set, and any holder of the args can change it.
        /// </summary>
        public string OperationDescription { get; set; }
    }
}
