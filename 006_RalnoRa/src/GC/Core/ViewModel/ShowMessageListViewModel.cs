/*
 * Backs a message dialog that shows a text, a caption, an icon, a list of items in columns and a
 * set of buttons. The constructor stores these values, and storing the button choice through the
 * Button setter turns it into four visibility flags for Ok, Cancel, Yes and No. The columns are
 * worked out from ListType the first time they are read, unless they have already been set. The
 * generic subclass sets ListType to its item type before any read. The view model has an empty
 * title, no menu, presenter or model, and it always allows its commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    public class ShowMessageListViewModel : ViewModelBase
    {

        /// <summary>
        /// Button is assigned through its property setter, so the visibility flags are already
        /// correct once construction finishes.
        /// </summary>
        public ShowMessageListViewModel(string messageBoxText,string caption, List<object> listDetails, MessageButton button,string icon)
        {
            MessageBoxText = messageBoxText;
            Caption = caption;
            ListDetails = listDetails;
            Button = button;
            Icon = icon;
        }



        public string MessageBoxText { get; set; }
        public virtual List<object> ListDetails { get; set; }
        public Type ListType { get;set; }
        private MessageButton _button;
        public MessageButton Button
        {
            get
            {
                return _button;
            }
            set
            {
                // Each assignment first clears all four flags and then sets only those for the new
                // value. Going from YesNoCancel to OK leaves only Ok visible, and a value with no
                // case leaves every button hidden.
                _button = value;
                buttonCancelVisibility = false;
                buttonOkVisibility = false;
                buttonYesVisibility = false;
                buttonNoVisibility = false;
                switch (_button)
                {
                    case MessageButton.OK:
                        buttonOkVisibility = true;
                        break;
                    // For example, OKCancel gives Ok and Cancel true and Yes and No false.
                    case MessageButton.OKCancel:
                        buttonCancelVisibility = true;
                        buttonOkVisibility = true;
                        break;
                    case MessageButton.YesNo:
                        buttonYesVisibility = true;
                        buttonNoVisibility = true;
                        break;
                    case MessageButton.YesNoCancel:
                        buttonYesVisibility = true;
                        buttonNoVisibility = true;
                        buttonCancelVisibility = true;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// These flags have no setters and change only through the Button setter.
        /// </summary>
        private bool buttonCancelVisibility;
        public bool ButtonCancelVisibility
        {
            get { return buttonCancelVisibility; }
        }


        private bool buttonOkVisibility;
        public bool ButtonOkVisibility
        {
            get { return buttonOkVisibility; }
        }

        private bool buttonYesVisibility;
        public bool ButtonYesVisibility
        {
            get { return buttonYesVisibility; }
        }

        private bool buttonNoVisibility;
        public bool ButtonNoVisibility
        {
            get { return buttonNoVisibility; }
        }

        public string Icon { get; set; }

        private ObservableCollection<Column> _modelColumns;
        public ObservableCollection<Column> ModelColumns
        {
            get
            {
                // The columns are cached on the first read, so ListType must be set before then.
                // Changing ListType afterwards does not refresh them, but assigning ModelColumns
                // replaces the cache.
                if (_modelColumns == null)
                {
                    _modelColumns = ListType.GetColumns();
                }
                return _modelColumns;
            }
            set { _modelColumns=value; }
        }

        public string Caption { get; }
       

        public override Type ModelType => ListType;
       
        public override string Title
        {
            get { return ""; }
        }

        public override MenuGroups Menu { get { return null; } }

      

        /// <summary>
        /// Commands on this view model are always enabled.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        public override PresenterBase BasePresenter => null;

        public override object BaseModel => null;
    }

    /// <summary>
    /// The message list of items of one type (the main window's ShowMessageList): the columns
    /// given, or those of the type when none are.
    /// </summary>
    public class ShowMessageListViewModel<T> : ShowMessageListViewModel
    {
        public ShowMessageListViewModel(string messageBoxText, string caption, List<T> listDetails, ObservableCollection<Column> columns, MessageButton button, string icon)
            : base(messageBoxText, caption, listDetails.Cast<object>().ToList(), button, icon)
        {
            ListType = typeof(T);
            // When columns is null, ModelColumns is left unset and is later derived from
            // typeof(T).
            if (columns != null)
                ModelColumns = columns;
        }
    }
}
