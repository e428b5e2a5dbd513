/*
 * Holds one bank account as a plain data object. Each property reads and writes its private field
 * with no validation, covering identification, the national account parts, international codes and
 * payment flags. Clone gives a caller a copy it can edit.
 */
using System.Data.Common;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class BankAccount
    {
        private int _id;
        private BankAccountType _bankAccountType;
        private string _entityKeyId;
        private string _description;
        private string _country;
        private string _cABank;
        private string _cAAgency;
        private string _cASimpleAccount;
        private string _checkDigit;
        private string _iban;
        private string _bankName;
        private string _swiftCode;
        private string _password;
        private bool _remittanceAccount;
        private int _suffix;
        private int _suffixStandard58;
        private bool _defaultPayments;
        /// <summary>
        /// The explicit 0 matches the default int value, so a new account starts with code 0.
        /// </summary>
        private int _localInstrumentCode = 0;
        private string _holder;

        public int Id {
            get { return _id; }
            set { _id = value; }
        }

        public BankAccountType BankAccountType {
            get { return _bankAccountType; }
            set { _bankAccountType = value; }
        }
        
        public string EntityKeyId {
            get { return _entityKeyId; }
            set { _entityKeyId = value; }
        }

        public string Description {
            get { return _description; }
            set { _description = value; }
        }
        
        public string Country {
            get { return _country; }
            set { _country = value; }
        }
        
        public string CABank {
            get { return _cABank; }
            set { _cABank = value; }
        }

        public string CAAgency {
            get { return _cAAgency; }
            set { _cAAgency = value; }
        }
        
        public string CASimpleAccount {
            get { return _cASimpleAccount; }
            set { _cASimpleAccount = value; }
        }
        
        public string CheckDigit {
            get { return _checkDigit; }
            set { _checkDigit = value; }
        }
        
        public string IBAN {
            get { return _iban; }
            set { _iban = value; }
        }

        public string BankName {
            get { return _bankName; }
            set { _bankName = value; }
        }
        
        public string SwiftCode {
            get { return _swiftCode; }
            set { _swiftCode = value; }
        }
        
        public string Password {
            get { return _password; }
            set { _password = value; }
        }
        
        public bool RemittanceAccount {
            get { return _remittanceAccount; }
            set { _remittanceAccount = value; }
        }
        
        public int Suffix {
            get { return _suffix; }
            set { _suffix = value; }
        }
        
        public int SuffixStandard58 {
            get { return _suffixStandard58; }
            set { _suffixStandard58 = value; }
        }
        
        public bool DefaultPayments {
            get { return _defaultPayments; }
            set { _defaultPayments = value; }
        }
        
        public int LocalInstrumentCode {
            get { return _localInstrumentCode; }
            set { _localInstrumentCode = value; }
        }
        
        public string Holder {
            get { return _holder; }
            set { _holder = value; }
        }


        public BankAccount()
        {
        }

        /// <summary>
        /// Makes a shallow copy with MemberwiseClone, copying every field as is. Strings, ints and
        /// bools cannot be changed through the copy, so setting properties on the clone leaves the
        /// original alone. BankAccountType is the exception: it is shared if it is a reference
        /// type.
        /// </summary>
        public BankAccount Clone()
        {
            return (BankAccount)this.MemberwiseClone();
        }
    }
}
