using System.Collections.Generic;
using System.Runtime.InteropServices;

using HigLabo.Mime;
using System.Net.Mail;

namespace RalnoRa.Utils
{
	/// <summary>
	/// Simple class used in to organize several addresses
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class MailAddressList : IMailAddressList
	{
		private List<HigLabo.Mime.MailAddress> addresses;
		public MailAddressList()
		{
			addresses = new List<HigLabo.Mime.MailAddress>();
		}

		/// <summary>
		/// Clears the list
		/// </summary>
		public void Clear()
		{
			addresses.Clear();
		}

		/// <summary>
		/// Adds a new email address to the list
		/// </summary>
		/// <param name="address"></param>
		public void Add(string address)
		{
			// There is no duplicate check, so the same address added twice appears twice in the
			// list.
			addresses.Add(new HigLabo.Mime.MailAddress(address));
		}

		/// <summary>
		/// Returns the number of addresses in the list
		/// </summary>
		public int Count
		{
			get
			{
				return addresses.Count;
			}
		}

		public List<HigLabo.Mime.MailAddress> Addresses
		{
			get
			{
				return addresses;
			}
		}
	}
}
