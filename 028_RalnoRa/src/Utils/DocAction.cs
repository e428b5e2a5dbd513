namespace RalnoRa.Utils
{
	/// <summary>
	/// New is 0 and the default.
	/// </summary>
	public enum DocAction
	{
		New = 0,
		Edit = 1,
		Delete = 2,
		Cancel = 3,
		/// <summary>Opening a document to look at it: the "{KeyId}.View" permission of the group permission tree.</summary>
		View = 4
	}
}
