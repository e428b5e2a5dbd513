/*
 * Adds to the amount parameters the labels shown for positive and negative balances. Both start
 * null, and each attribute constructor fills them, by default with "D" and "C".
 */
namespace RalnoRa.Utils {
    public class AmountWithDebitCreditCellTemplateParameters : AmountCellTemplateParameters {

		#region Properties

        private string _positiveBalanceLabel;
		private string _negativeBalanceLabel;

		#endregion
		#region Getters/Setters

        public string PositiveBalanceLabel {
            get
            {
                return _positiveBalanceLabel;
            }
            set
            {
                _positiveBalanceLabel = value;
            }
        }

		public string NegativeBalanceLabel {
			get {
				return _negativeBalanceLabel;
			}
			set {
				_negativeBalanceLabel = value;
			}
		}

		#endregion
	}

}
