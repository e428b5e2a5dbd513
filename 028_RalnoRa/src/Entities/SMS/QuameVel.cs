/*
 * Holds one outgoing SMS for display in lists: the text, the recipient numbers, the sender and
 * send options, and a status that drives a readable status line. The constructor sets the start
 * time to now and the status to pending, and it copies the sender name from the global SMS
 * configuration when one exists. CharCount weighs each character of the text, counting those in
 * DoubleChars twice, and MessageCount splits that weight into parts of 160 units. Status and Error
 * raise PropertyChanged for themselves and also for StatusMessage, which is built from both. The
 * other setters store their values without raising any notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using RalnoRa.Utils;

namespace RalnoRa.Entities.SMS
{
    public class QuameVel : INotifyPropertyChanged
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public QuameVel()
        {
            this._startDate = DateTime.Now;
            this._status = SmsStatus.Pending;
            // The global configuration may be absent, and then AlfaSender stays null until it is
            // set.
            if (GlobalVars.GlobalSMSConfig != null)
            {
                this._alfaSender = GlobalVars.GlobalSMSConfig.AlfaSender;
            }
        }
        
        #region Fields

        private int _cc;
        private int _TTL;
        private int _send24;
        private string _error;
        private SmsStatus _status;
        private string _alfaSender;
        private string _messageText;
        private DateTime _startDate;
        private string _statusMessage;
        private List<string> _phoneNumbers;
        
        /// <summary>
        /// Characters that CharCount counts as two units each. The array is static, so it is shared
        /// by every instance.
        /// </summary>
        public static char[] DoubleChars = { '\\','|','{','}','[',']','€'};
        #endregion
        




        #region Properties

        

        [DisplayNameLocalized(38155)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [ColumnWidth(80)]
        public string NumbersHolder
        {
            get
            {
                // A null list and an empty list both give an empty string. Otherwise the numbers
                // are joined with semicolons, so ["a","b"] gives "a;b".
                if (this._phoneNumbers != null && this._phoneNumbers.Count > 0)
                {
                    return string.Join(";", this._phoneNumbers);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        [ColumnWidth(250)]
        [DisplayNameLocalized(38156)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public string MessageText
        {
            get{ return this._messageText;}
            set { this._messageText = value;}
        }

        [DisplayNameLocalized(38157)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [ColumnWidth(50)]
        public int CharCount
        {
            get { 
                // Null or empty text counts as 0.
                if(!string.IsNullOrEmpty(_messageText))
                {
                    int lNr = 0;
                    foreach(char lC in _messageText)
                    {
                        // A DoubleChars member adds 2 and any other character adds 1, so "a[b]"
                        // weighs 1+2+1+2 = 6.
                        if (DoubleChars.Contains(lC))
                        {
                            lNr = lNr + 2;
                        }
                        else
                        {
                            lNr++;
                        }
                    }
                    return lNr;
                }
                return 0;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [ColumnWidth(50)]
        [DisplayNameLocalized(38158)]
        public int MessageCount
        {
            get {
                // Empty text still counts as one message.
                if (this.CharCount > 0)
                {
                    // The count is converted to double before dividing so that Math.Ceiling rounds
                    // a partial part up: 160 gives 1, and 161 gives ceiling(1.00625) = 2.
                    return (int)Math.Ceiling((System.Convert.ToDouble(this.CharCount) / 160));
                }
                else
                {
                    return 1;
                }
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [ColumnWidth(80)]
        [DisplayNameLocalized(38165)]
        public string StatusMessage
        {
            get {
                        // Any status not matched below returns this empty string.
                        string lMessage = string.Empty;
                        switch(this._status)
                        {
                        
                            case SmsStatus.Pending:
                                lMessage = "Pendente";
                                break;
                            
                            case SmsStatus.Sent:
                                lMessage = "Enviado";
                                break;
                            
                            case SmsStatus.Error:
                                // Error may be null here, which gives only the "Error: " prefix.
                                lMessage = string.Format("Error: {0}",this.Error);
                                break;
                        
                        }             
                        return lMessage; 
            }
            
        }

        [EnumCellTemplate(typeof(SmsStatus),false,false)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DisplayNameLocalized(38165)]
        public SmsStatus Status
        {
            get{ return this._status;}
            set {this._status = value;
                // StatusMessage is derived from the status, so listeners are told to refresh it as
                // well.
                this.RaisePropertyChanged("Status");
                this.RaisePropertyChanged("StatusMessage");
                }
        }
        
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DisplayNameLocalized(38159)]
        public int CC
        {
            get { return this._cc; }
            set { this._cc = value; }
        }

        [DisplayNameLocalized(38160)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int TTL
        {
            get{ return this._TTL;}
            set{ this._TTL = value;}
        }

        [DisplayNameLocalized(38161)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public int Send24
        {
            get{ return this._send24;}
            set{this._send24 = value;}
        }

        [DisplayNameLocalized(38162)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string AlfaSender
        {
            get{ return this._alfaSender;}
            set { this._alfaSender = value;}
        }
        
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [DisplayNameLocalized(38163)]
        public DateTime StartDate
        {
            get{ return this._startDate;}
            set{ this._startDate = value;}
        }

        [DisplayNameLocalized(38164)]
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public List<string> PhoneNumbers
        {
            get { return this._phoneNumbers; }
            set { this._phoneNumbers = value; }
        }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string Error
        {
            get { return this._error; }
            set 
            { 
                this._error = value;
                this.RaisePropertyChanged("Error");
                // The error text feeds the Error branch of StatusMessage, so that text is
                // refreshed too.
                this.RaisePropertyChanged("StatusMessage");
            }
        }

        #endregion
        
        #region Methods

        public   void RaisePropertyChanged(String propertyName)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot lead to invoking null.
            PropertyChangedEventHandler lHandler = PropertyChanged;
		        
		        if (lHandler != null)
		        {
		            lHandler(this, new PropertyChangedEventArgs(propertyName));
		        }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
    }

    
}
