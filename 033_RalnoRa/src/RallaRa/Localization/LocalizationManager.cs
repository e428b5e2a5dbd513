using System;
using System.Collections.Generic;

namespace RalnoRa.RallaRa.Localization
{
	/// <summary>The texts of the server's charge window, in the culture of its settings (pt-PT unless set).</summary>
	public static class LocalizationManager
	{
		private static readonly Dictionary<string, Dictionary<string, string>> _texts = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase)
		{
			["pt"] = new Dictionary<string, string> { ["Title_CashPayment"] = "Pagamento em numerário" },
			["en"] = new Dictionary<string, string> { ["Title_CashPayment"] = "Cash payment" },
		};

		private static string _language = "pt";

		/// <summary>A culture such as "pt-PT" or "en-GB" picks its language; an unknown one keeps English.</summary>
		public static void SetLanguage(string culture)
		{
			string language = culture.Split('-')[0];
			_language = _texts.ContainsKey(language) ? language : "en";
		}

		public static string GetString(string key)
		{
			return _texts[_language].TryGetValue(key, out string text) ? text : key;
		}
	}
}
