/*
 * Carries the configuration of one sale point: identifier, configuration id, description, default
 * retail price and default payment type, all as plain get/set properties. The constructor records
 * GetHashCode() once, and HasChanges later compares the current GetHashCode() with that stored
 * value, returning true on any difference. Clone returns a shallow copy that carries the recorded
 * value along.
 */
using System;

namespace RalnoRa.Entities {
    /// <summary>
    /// Objecto de negócio das configurações dos pontos de venda
    /// </summary>
    public class SalePointBE {

        #region variáveis

        /// <summary>
        /// Assigned only in the constructor; no setter or method updates it, so the comparison
        /// baseline stays the one taken at creation.
        /// </summary>
        private int _initialHashCode;
        private int _id;
        private int _configId;
        private String _description;
        private int _defaultRetailPrice;
        private int _defaultPaymentType;
        #endregion

        #region construtores
        public SalePointBE() {
            _initialHashCode = GetHashCode();
        }
        #endregion

        #region getters/setters
        
        public int Id {
            get {
                return _id;
            }
            set {
                _id = value;
            }
        }

        public int ConfigId
        {
            get
            {
                return _configId;
            }
            set
            {
                _configId = value;
            }
        }

        public String Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        public int DefaultRetailPrice {
            get {
                return _defaultRetailPrice;
            }
            set {
                _defaultRetailPrice = value;
            }
        }

        public int DefaultPaymentType {
            get {
                return _defaultPaymentType;
            }
            set {
                _defaultPaymentType = value;
            }
        }
        #endregion

        #region Manipular Entidade
        /// <summary>
        /// Clona entidade
        /// </summary>
        public SalePointBE Clone() {
            // MemberwiseClone copies every field, including _initialHashCode; the only reference
            // field is a string, so a later assignment to Description on one copy does not show in
            // the other.
            return (SalePointBE)MemberwiseClone();
        }

        /// <summary>
        /// Verifica se existem alterações na entidade
        /// </summary>
        public Boolean HasChanges() {
            if (_initialHashCode != GetHashCode()) {
                return true;
            }

            return false;
        }
        #endregion
    }
}
