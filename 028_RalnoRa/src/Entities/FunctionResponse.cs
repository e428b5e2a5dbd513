/*
 * Collects the outcome of an operation: a success flag, a list of error texts and a flag that
 * allows those errors to be shown. AppendError marks failure as it adds text, and Merge folds
 * another response into this one. ShowErrorMessage joins, logs and displays the errors of a failed
 * response. Success starts false, so a caller must set it to true for a successful result.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Class that can be used to return information about a function
    /// </summary>
    public partial class FunctionResponse
    {
        private List<string> _errorList;
        private bool _success = false;
        private bool _canShowErrorMessage = false;


        public FunctionResponse()
        {

        }

        public bool Success
        {
            get { return _success; }
            set { _success = value; }
        }

        public bool CanShowErrorMessage
        {
            get { return _canShowErrorMessage; }
            set { _canShowErrorMessage = value; }
        }

        /// <summary>
        /// The getter creates an empty list whenever the field is null, including after null is
        /// assigned, so reading it never yields null.
        /// </summary>
        public List<string> ErrorList
        {
            get 
            {
                if (_errorList == null)
                {
                    _errorList = new List<string>();
                }

                return _errorList; 
            }
            set { _errorList = value; }
        }

        /// <summary>
        /// Joins the errors with newlines, so errors a and b give a, a newline, then b. With no
        /// errors it returns null, not an empty string.
        /// </summary>
        public string GetErrorMessage()
        {
            string error = null;
            for (int i = 0; i < ErrorList.Count; i++)
            {
                if (i == 0)
                {
                    error = ErrorList[i];
                }
                else
                {
                    error = error + "\n" + ErrorList[i];
                }
            }

            return error;
        }

        /// <summary>
        /// Returns the joined errors only when the call did not succeed, shows them when either
        /// the instance flag or showMessage allows it, and writes them to the log when asked.
        /// </summary>
        public string ShowErrorMessage(bool showMessage = false, bool writeLog = false)
        {
            string message = string.Empty;

            if (!_success)
            {
                message = GetErrorMessage();

                if (writeLog && !string.IsNullOrEmpty(message))
                {
                    RalnoRa.Utils.Log.Write(message);
                }

                if (_canShowErrorMessage || showMessage)
                {
                    // Up to three errors go into one warning box as joined text; four or more are
                    // shown as a list.
                    if (ErrorList.Count <= 3)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33860), message);
                    }
                    else
                    {
                        MessageDispatcher.ShowMessageList(Language.Translate(39595), Language.Translate(33860), ErrorList, MessageButton.OK, ViewMessageImage.Warning);
                    }
                }
            }

            // An empty string for a successful response; otherwise GetErrorMessage's result, which
            // is null when the list is empty.
            return message;
        }

        public void AppendError(string error)
        {
            // Any appended error marks the response failed, even if Success was true.
            _success = false;
            ErrorList.Add(error);
        }

        public FunctionResponse Merge(FunctionResponse response)
        {
            // Success stays true only if both responses succeeded. The other response's errors are
            // appended after this one's, and returning this lets calls be chained.
            _success &= response.Success;
            this.ErrorList.AddRange(response.ErrorList);
            return this;
        }
    }
}
