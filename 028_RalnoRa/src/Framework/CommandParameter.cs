/*
 * Two plain data holders. MessageOption carries the icon, option text, description and helper text
 * of one choice, plus a caller-set Tag. CommandParameter carries an action, an action category, a
 * command id, up to three Type slots and an untyped ExtraData value. Every CommandParameter
 * constructor ends in the three-Type constructor, so any type slot not given stays null, while the
 * string fields keep their empty-string defaults unless a constructor or setter replaces them.
 */
using System;

namespace RalnoRa.Framework {
        public class MessageOption {
        /// <summary>
        /// Chaining to the option-only constructor sets Option before the body runs.
        /// </summary>
        public MessageOption(string icon, string option, string description, string helper = null) : this(option) {
            this.Icon = icon;
            this.Description = description;
            // A null or empty helper is skipped, so Helper stays null rather than holding "".
            if (!String.IsNullOrEmpty(helper)) {
                this.Helper = helper;
            }
        }
        public MessageOption(string option) {
            this.Option = option;
        }

        public string Icon {
            get;
            set;
        }
        public string Option {
            get;
            set;
        }
        /// <summary>Any value the caller attaches to tell the chosen option apart.</summary>
        public object Tag {
            get;
            set;
        }
        public string Description {
            get;
            set;
        }
        public string Helper {
            get;
            set;
        }
    }


	public class CommandParameter {
		#region Fields
		/// <summary>
		/// These initializers run before any constructor body. No constructor sets _commandId, so
		/// it stays empty until CommandId is assigned.
		/// </summary>
		private string _action = String.Empty;
		private string _actionCategory = String.Empty;
		private string _commandId = String.Empty;

		private Type _parameter1;
		private Type _parameter2;
		private Type _parameter3;
		#endregion

		#region Constructors
		public CommandParameter () : this (null, null, null)
		{
		}

		public CommandParameter (string action) : this (null, null, null)
		{
			// A null action is stored as given and replaces the empty-string default.
			_action = action;
		}
		
		/// <summary>An action with what is to be done with it (a layout's guid and "Preview"), kept as its category.</summary>
		public CommandParameter (string action, string task) : this (null, null, null)
		{
			_action = action;
			_actionCategory = task;
		}
		
		public CommandParameter (Type t1) : this (t1, null, null)
		{
		}
		
		public CommandParameter (Type t1, Type t2) : this (t1, t2, null)
		{
		}

		public CommandParameter (Type t1, Type t2, Type t3)
		{
			_parameter1 = t1;
			_parameter2 = t2;
			_parameter3 = t3;
		}
		#endregion

		#region Properties
		public string CommandId {
			get { return _commandId;}
			set { _commandId = value; }
		}
		public string Action {
			get { return _action;}
			set { _action = value; }
		}
		public string ActionCategory {
			get { return _actionCategory; }
			set { _actionCategory = value; }
		}
		
		public Type Parameter1 {
			get { return _parameter1; }
			set { _parameter1 = value; }
		}
		
		public Type Parameter2 {
			get { return _parameter2; }
			set { _parameter2 = value; }
		}
		
		
		public Type Parameter3 {
			get { return _parameter3; }
			set { _parameter3 = value; }
		}

        /// <summary>
        /// ExtraData starts null because no constructor assigns it.
        /// </summary>
        public object ExtraData {
            get;
            set;
        }
		#endregion
	}
}
