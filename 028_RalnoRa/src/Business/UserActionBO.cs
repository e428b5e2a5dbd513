/*
 * Wraps one user action entity and passes insert, update, delete and select-by-id requests for
 * that entity type directly to the static Db layer. Each method returns whatever the matching Db
 * method returns.
 */
using System;
using System.Data.Common;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Language;
using RalnoRa.Services;

namespace RalnoRa.Business
{
    public class UserActionBO
    {
        #region Constructors

        /// <summary>
        /// Set through the constructor or the property only. The Db methods take their entity as an
        /// argument and never read this field.
        /// </summary>
        private UserActionBE _userAction;
        public UserActionBO() { }

        public UserActionBO(UserActionBE userAction)
        {
            _userAction = userAction;
        }

        public UserActionBE UserAction
        {
            get
            {
                return _userAction;
            }

            set
            {
                _userAction = value;
            }
        }

        #endregion Constructors

        #region Public Methods

        public int DbInsert(UserActionBE userAction)
        {
            return Db.UserActionInsert(userAction);
        }

        public int DbUpdate(UserActionBE userAction)
        {
            return Db.UserActionUpdate(userAction);
        }

        public int DbDelete(UserActionBE userAction)
        {
            return Db.UserActionDelete(userAction);
        }

        public UserActionBE DbSelect(Int32 userActionId)
        {
            return Db.UserActionSelect(userActionId);
        }

        #endregion Public Methods
    }
}
