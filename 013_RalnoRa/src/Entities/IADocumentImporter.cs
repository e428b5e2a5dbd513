/*
 * Holds the settings and sign-in state of the document-import connection, and backs an account
 * form with properties that raise change notifications. Saving goes through Serialize, which
 * writes the object as JSON with Newtonsoft.Json. Loading goes through Deserialize, which reads
 * that JSON into a temporary instance and copies a fixed subset of its values onto this one.
 * Setting IsAuthentication or IsRegistration to true hides the forgot-password and
 * password-recovery groups through DisableAccountRecoveryGroups. The validation methods return
 * localized messages from Language.Translate, and DisplayErrorProvider uses the recovery-group
 * flag to choose which password field it checks.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Derives from SmartConnection and implements IConfig; the overrides below fix the connection
    /// type and leave both credential descriptions empty.
    /// </summary>
    public class IADocumentImporter : SmartConnection, IConfig
    {
        /// <summary>
        /// Constant identifiers for IConfig; SecondaryId is always empty.
        /// </summary>
        public string Id => "IADocumentImporter";

        public string SecondaryId => string.Empty;

        public bool IsNew { get; set; }

        /// <summary>
        /// The setter discards its value, so Type reads IAInvoice even after an assignment or
        /// deserialization.
        /// </summary>
        public override SmartConnectionType Type { get => SmartConnectionType.IAInvoice; set { } }

        public override string CredentialDescription => string.Empty;

        public override string CredentialExtraDescription => string.Empty;

        public override bool IsExpired { get; set; }

        /// <summary>
        /// This field has no JsonIgnore, so a non-null request is written by Serialize, and a
        /// shallow Clone shares this same instance with the copy.
        /// </summary>
        private UserCredentialsRequest _userCredentials;
        public UserCredentialsRequest UserCredentials
        {
            get => _userCredentials;
            set
            {
                _userCredentials = value;
                RaisePropertyChanged("UserCredentials");
            }
        }

        /// <summary>
        /// Defaults to SolroMex.Number until a stored value or the user replaces it.
        /// </summary>
        private string _username = SolroMex.Number;
        public string Username
        {
            get => _username;
            set
            {
                _username = value;
                RaisePropertyChanged("Username");
            }
        }

        private string _password;
        /// <summary>
        /// Serialize leaves this out of the JSON, so Deserialize cannot restore it, yet IsEqual
        /// still compares it.
        /// </summary>
        [JsonIgnore]
        public string Password
        {
            get  => _password;
            set
            {
                _password = value;
                RaisePropertyChanged("Password");
            }
        }

        private string _newPassword;
        [JsonIgnore]
        public string NewPassword
        {
            get => _newPassword;
            set
            {
                _newPassword = value;
                RaisePropertyChanged("NewPassword");
            }
        }

        /// <summary>
        /// Unlike Password, OldPassword and ConfirmedPassword carry no JsonIgnore, so Serialize
        /// writes them and Deserialize copies both back.
        /// </summary>
        private string _oldPassword;
        public string OldPassword
        {
            get => _oldPassword;
            set
            {
                _oldPassword = value;
                RaisePropertyChanged("OldPassword");
            }
        }

        private string _confirmedPassword;
        public string ConfirmedPassword
        {
            get => _confirmedPassword;
            set
            {
                _confirmedPassword = value;
                RaisePropertyChanged("ConfirmedPassword");
            }
        }

        /// <summary>
        /// Serialize writes the token, Deserialize copies it back, and IsEqual ignores it.
        /// </summary>
        private string _token;
        public string Token
        {
            get => _token;
            set
            {
                _token = value;
                RaisePropertyChanged("Token");
            }
        }

        private bool _isAuthentication;
        [JsonIgnore]
        public bool IsAuthentication
        {
            get => _isAuthentication;
            // The field is assigned first because DisableAccountRecoveryGroups reads
            // _isAuthentication; setting false leaves the group flags as they are.
            set
            {
                _isAuthentication = value;
                if(_isAuthentication)
                    DisableAccountRecoveryGroups();
                RaisePropertyChanged("IsAuthentication");
            }
        }

        private bool _isRegistration;
        [JsonIgnore]
        public bool IsRegistration
        {
            get => _isRegistration;
            // Same order as IsAuthentication: assign, then hide the recovery groups only when the
            // new value is true.
            set
            {
                _isRegistration = value;
                if (_isRegistration)
                    DisableAccountRecoveryGroups();
                RaisePropertyChanged("IsRegistration");
            }
        }

        private string _email;
        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                RaisePropertyChanged("Email");
            }
        }

        /// <summary>
        /// Plain auto-property: assigning it raises no PropertyChanged, and Serialize does not
        /// write it.
        /// </summary>
        [JsonIgnore]
        public bool IsAccountCheckEnabled { get; set; }

        private string _emailVerificationCode;
        [JsonIgnore]
        public string EmailVerificationCode
        {
            get => _emailVerificationCode;
            set
            {
                _emailVerificationCode = value;
                RaisePropertyChanged("EmailVerificationCode");
            }
        }

        private bool _isForgotPasswordGroupVisible;
        public bool IsForgotPasswordGroupVisible
        {
            get => _isForgotPasswordGroupVisible;
            set
            {
                _isForgotPasswordGroupVisible = value;
                RaisePropertyChanged("IsForgotPasswordGroupVisible");
            }
        }

        /// <summary>
        /// DisplayErrorProvider reads this flag through its field to choose NewPassword over
        /// Password.
        /// </summary>
        private bool _isPasswordRecoveryGroupVisible;
        public bool IsPasswordRecoveryGroupVisible
        {
            get => _isPasswordRecoveryGroupVisible;
            set
            {
                _isPasswordRecoveryGroupVisible = value;
                RaisePropertyChanged("IsPasswordRecoveryGroupVisible");
            }
        }

        [JsonIgnore]
        public bool IsAuthenticationInputVisible { get; set; }

        /// <summary>
        /// DisplayErrorProvider sets this and raises the change event itself, because this
        /// auto-property does not; it has no JsonIgnore, so it is serialized.
        /// </summary>
        public string PasswordErrorProvider { get; set; }

        public bool AttachImportedFilesToDigititalArchive { get; set; }

        public bool ChangePriceWhenChangingProduct { get; set; }

        public bool ChangeTaxRateWhenChangingProduct { get; set; }

        /// <summary>
        /// Starts true, so JSON without an Active key still yields true after Deserialize, since
        /// the temporary object carries this default.
        /// </summary>
        public override bool Active { get; set; } = true;

        /// <summary>
        /// MemberwiseClone makes a shallow copy: reference members such as UserCredentials are
        /// shared with the original, while flags are copied by value and strings cannot be changed
        /// in place.
        /// </summary>
        public override SmartConnection Clone()
        {
            IADocumentImporter newConnection = (IADocumentImporter)MemberwiseClone();
            return newConnection;
        }

        public IADocumentImporter(){}
      

        /// <summary>
        /// Same shallow copy as Clone, but typed as IADocumentImporter so callers need no cast.
        /// </summary>
        public IADocumentImporter CloneDocumenteImporter()
        {
            IADocumentImporter newConnection = (IADocumentImporter)MemberwiseClone();
            return newConnection;
        }

        /// <summary>
        /// Returns true only when the JSON yields a non-null object. Ten settings are then copied
        /// through their setters, so each one that notifies raises PropertyChanged. Password,
        /// NewPassword, Email, UserCredentials and the UI flags are not copied. If deserialization
        /// throws, for example on malformed text, the exception is swallowed and the method returns
        /// false without changing this object. The JSON literal null also returns false.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                // Newtonsoft.Json builds the temporary object with the parameterless constructor,
                // so any key missing from the JSON leaves that property at its default: Active,
                // UseIncomingDescription and SearchDocumentForTheSupplierSKU stay true, and
                // Username keeps its initial value.
                var documentImporterObject = JsonConvert.DeserializeObject<IADocumentImporter>(objectString);

                if (documentImporterObject != null)
                {
                    this.Active = documentImporterObject.Active;
                    this.Username = documentImporterObject.Username;
                    this.ConfirmedPassword = documentImporterObject.ConfirmedPassword;
                    this.OldPassword = documentImporterObject.OldPassword;
                    this.Token = documentImporterObject.Token;
                    this.AttachImportedFilesToDigititalArchive = documentImporterObject.AttachImportedFilesToDigititalArchive;
                    this.UseIncomingDescription = documentImporterObject.UseIncomingDescription;
                    this.ChangePriceWhenChangingProduct = documentImporterObject.ChangePriceWhenChangingProduct;
                    this.ChangeTaxRateWhenChangingProduct = documentImporterObject.ChangeTaxRateWhenChangingProduct;
                    this.SearchDocumentForTheSupplierSKU = documentImporterObject.SearchDocumentForTheSupplierSKU;
                    return true;
                }

            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Compares eight settings, including Password. Token, OldPassword, ConfirmedPassword and
        /// the UI state are ignored, so two objects that differ only in those are equal. Null or
        /// any other type returns false.
        /// </summary>
        public override bool IsEqual(object obj)
        {
            if(!(obj is IADocumentImporter documentImporter))
                return false;

            return Active == documentImporter.Active && Username == documentImporter.Username && Password == documentImporter.Password
                && AttachImportedFilesToDigititalArchive == documentImporter.AttachImportedFilesToDigititalArchive && UseIncomingDescription == documentImporter.UseIncomingDescription
                && ChangePriceWhenChangingProduct == documentImporter.ChangePriceWhenChangingProduct && ChangeTaxRateWhenChangingProduct == documentImporter.ChangeTaxRateWhenChangingProduct
                && SearchDocumentForTheSupplierSKU == documentImporter.SearchDocumentForTheSupplierSKU;
        }

        /// <summary>
        /// Newtonsoft.Json writes this class's public properties except those marked JsonIgnore, so
        /// Password, NewPassword, EmailVerificationCode, IsAccountCheckEnabled,
        /// IsAuthenticationInputVisible and the authentication flags are left out.
        /// </summary>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Each field is cleared through its setter, so each raises PropertyChanged; OldPassword,
        /// Token and Username are left as they are.
        /// </summary>
        public void ClearPasswordFields()
        {
            Password = string.Empty;
            ConfirmedPassword = string.Empty;
            NewPassword = string.Empty;
            EmailVerificationCode = string.Empty;
            Email = string.Empty;
        }

        /// <summary>
        /// Checks only character classes, not length; each of the four patterns must match
        /// somewhere in the string. For example, "Ab1!" returns true and "ab1!" returns false for
        /// lack of an uppercase letter. [\W_] counts the underscore and any non-word character,
        /// including a space. Each check has a 100 ms limit; if it is exceeded, Regex throws
        /// RegexMatchTimeoutException, and nothing here catches it.
        /// </summary>
        public bool IsSecurePassword(string password)
        {
            if (password == null)
                return false;

            var regexPatternTimeout = TimeSpan.FromMilliseconds(100);

            bool hasUpperCase = Regex.IsMatch(password, "[A-Z]", RegexOptions.None, regexPatternTimeout);
            bool hasLowerCase = Regex.IsMatch(password, "[a-z]", RegexOptions.None, regexPatternTimeout);
            bool hasDigit = Regex.IsMatch(password, @"\d", RegexOptions.None, regexPatternTimeout);
            bool hasSpecialChar = Regex.IsMatch(password, @"[\W_]", RegexOptions.None, regexPatternTimeout);

            return hasUpperCase && hasLowerCase && hasDigit && hasSpecialChar;
        }

        public bool ValidateEmail(string email)
        {
            var regexPatternTimeout = TimeSpan.FromMilliseconds(100);

            var pattern = @"[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}";
            if (!Regex.IsMatch(email, pattern, RegexOptions.None, regexPatternTimeout))
                return false;

            return true;
        }

        /// <summary>
        /// For the two password field names, the value checked is NewPassword while the recovery
        /// group is visible and Password otherwise. The message is 42701 if that value fails
        /// IsSecurePassword, else 47024 if ConfirmedPassword is non-empty, else empty. Any other
        /// field name gets 47024. The message is then kept only when hasValidationError is true,
        /// and the flag is returned unchanged.
        /// </summary>
        public bool DisplayErrorProvider(string inputFieldName, bool hasValidationError)
        {
            if (inputFieldName == "RegisterPassword" || inputFieldName == "NewPassword")
            {
                var passwordToCheck = _isPasswordRecoveryGroupVisible ? NewPassword : Password;

                PasswordErrorProvider =
                    !IsSecurePassword(passwordToCheck)
                        ? Language.Translate(42701) // "A password deve ter no mínimo 8 caracteres mencionando uma minúscula, maiúscula, algarismo e um símbolo."
                        : !string.IsNullOrEmpty(ConfirmedPassword)
                        ? Language.Translate(47024)
                        : string.Empty;
            }
            else
                PasswordErrorProvider = Language.Translate(47024);

            // Example: field "NewPassword", recovery group visible, NewPassword "Ab1!",
            // ConfirmedPassword "x" and hasValidationError true keep 47024; with
            // hasValidationError false the provider is cleared to empty.
            PasswordErrorProvider = hasValidationError && PasswordErrorProvider != string.Empty ? PasswordErrorProvider : string.Empty;
            RaisePropertyChanged("PasswordErrorProvider");
            return hasValidationError;
        }

        /// <summary>
        /// The checks run in order and the first failure wins: empty gives 42701, under 8
        /// characters gives 42708, missing character classes gives 47022, and a non-empty
        /// confirmation that differs gives 47024. An empty confirmation passes here. Example:
        /// "Abcdefg1!" with confirmation "" returns an empty string.
        /// </summary>
        public string ValidatePassword(string password, string confirmedPassword)
        {
            if (string.IsNullOrEmpty(password))
                return Language.Translate(42701);

            if(password.Length < 8)
                return Language.Translate(42708);

            if (!IsSecurePassword(password))
                return Language.Translate(47022);

            if (!string.IsNullOrEmpty(confirmedPassword) && password != confirmedPassword)
                return Language.Translate(47024);

            return string.Empty;
        }

        /// <summary>
        /// Unlike ValidatePassword, an empty confirmation is an error here: an empty or differing
        /// confirmedPassword gives 47024. Length is not checked, and a null password fails
        /// IsSecurePassword, giving 47022.
        /// </summary>
        public string ValidateConfirmedPassword(string password, string confirmedPassword)
        {
            if (!IsSecurePassword(password))
                return Language.Translate(47022);

            if (string.IsNullOrEmpty(confirmedPassword) || password != confirmedPassword)
                return Language.Translate(47024);

            return string.Empty;
        }

        /// <summary>
        /// Hides both recovery groups only while registration or authentication is on; the two
        /// setters raise their own change events.
        /// </summary>
        public void DisableAccountRecoveryGroups()
        {
            if (_isRegistration || _isAuthentication)
            {
                IsForgotPasswordGroupVisible = false;
                IsPasswordRecoveryGroupVisible = false;
            }
        }

        /// <summary>
        /// Both default to true; Deserialize copies them, and IsEqual compares them.
        /// </summary>
        public bool UseIncomingDescription { get; set; } = true;
        public bool SearchDocumentForTheSupplierSKU { get; set; } = true;
    }
}
