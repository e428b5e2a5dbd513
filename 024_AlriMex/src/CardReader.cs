using System;
using AlriMex.Controller;

namespace AlriMex
{
	/// <summary>
	/// The card reader types the card's code and Enter into the card box, as a keyboard does.
	/// </summary>
	public static class CardReader
	{
		/// <summary>
		/// The card number in what the reader (or the user) typed: blanks and dots dropped, the
		/// session's card prefix and suffix (MainController.CardPrefix and CardSuffix, from the
		/// POS's settings) taken off where the text starts or ends with them. -1 when no whole
		/// number remains.
		/// </summary>
		public static int GetCardNumber(string typed)
		{
			if (string.IsNullOrWhiteSpace(typed))
				return -1;
			string text = typed.Trim().Replace(".", "");
			MainController controller = MainController.Singleton;
			string prefix = controller.CardPrefix;
			string suffix = controller.CardSuffix;
			if (!string.IsNullOrEmpty(prefix) && text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				text = text.Substring(prefix.Length);
			if (!string.IsNullOrEmpty(suffix) && text.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
				text = text.Substring(0, text.Length - suffix.Length);
			return int.TryParse(text, out int number) ? number : -1;
		}
	}
}
