/*
 * Account credentials for a SmartConnect service: login data, terminal, authorization hash, active
 * state, expiry and the device that uses them. Members marked JsonIgnore are left out of
 * serialized output. ServerOf maps each connection type to the server application that handles it.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Entities.DeviceAuth;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
	public class TorveVoCredentials : SmartConnection
	{
		string credentialId;
		string username;
		string password;
		int terminal;
		/// <summary>
		/// Filled by SmartConnectManager.FillAuthorizationCode with the chained hash of username,
		/// password, terminal and CredentialId.
		/// </summary>
		string authorization;
		bool active;
		/// <summary>
		/// Compared with the ToUnix value of the current time in IsExpired and turned back into a
		/// date by FromUnix for display.
		/// </summary>
		long expirationDate;
		SmartConnectionType _type;
		DeviceAuthentication _device;

		private bool _isNew;

		private bool _isChanged;

		public TorveVoCredentials ()
		{
		}

		public string CredentialId
		{
			get { return credentialId; }
			set { credentialId = value; }
		}

		public string Username
		{
			get { return username; }
			set { username = value; }
		}

		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		public int Terminal
		{
			get { return terminal; }
			set { terminal = value; }
		}

		public string Authorization
		{
			get { return authorization; }
			set { authorization = value; }
		}

		public override bool Active
		{
			get { return active; }
			set { active = value; }
		}

		/// <summary>The local service of these credentials (the Web API) is running.</summary>
		public bool Running { get; set; }

		/// <summary>
		/// Active credentials never count as expired. Example: an expiry in the past with Active
		/// true gives false; with Active false it gives true.
		/// </summary>
		public override bool IsExpired
		{
			get{
				return (default(DateTime).ToUnix(DateTime.Now) >= expirationDate) && !Active;
			}
		}

		public long ExpirationDate
		{
			get { return expirationDate; }
			set { expirationDate = value; }
		}

		public override SmartConnectionType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public DeviceAuthentication Device
		{
			get{ return _device; }
			set{ _device = value; }
		}

		[JsonIgnore]
		public string ExpirationDateHolder
		{
			// Shows the device alias when the credentials are active and linked to a device.
			// Otherwise it shows the expiry text, formatted with "g" in the current culture.
			get
			{
				if (Active && Device != null)
					return Device.Alias;
				
				return "Expira em " + default(DateTime).FromUnix(expirationDate).ToString("g");
			}
		}

		[JsonIgnore]
		public bool IsNew
		{
			get { return _isNew; }
			set { _isNew = value; }
		}

		[JsonIgnore]
		public bool IsChanged
		{
			get { return _isChanged; }
			set { _isChanged = value; }
		}

		[JsonIgnore]
		public override string CredentialDescription
		{
			get { return Username; }
		}

		[JsonIgnore]
		public override string CredentialExtraDescription
		{
			get { return ExpirationDateHolder; }
		}

		/// <summary>
		/// A shallow copy, so the clone shares the same Device object.
		/// </summary>
		public override SmartConnection Clone()
		{
			return (TorveVoCredentials)MemberwiseClone();
		}

		/// <summary>
		/// The same credential: same CredentialId and type.
		/// </summary>
		public override bool IsEqual(object obj)
		{
			// Only CredentialId and Type are compared; two credentials with null ids and the same
			// type also count as equal.
			return obj is TorveVoCredentials other && other.CredentialId == CredentialId && other.Type == Type;
		}

		public static SmartConnectionServer ServerOf(int type)
		{
			// The integer is cast without a range check, and a value outside the mapped types
			// gives None.
			return ServerOf((SmartConnectionType)type);
		}

		public static SmartConnectionServer ServerOf(SmartConnectionType type)
		{
			if (type == SmartConnectionType.XDOrders || type == SmartConnectionType.KitchenDisplay
				|| type == SmartConnectionType.POS_TERMINAL || type == SmartConnectionType.SMART_CONNECT)
				return SmartConnectionServer.XDPOS;
			else if (type == SmartConnectionType.ManagerApp)
				return SmartConnectionServer.MANAGER_APP;
			else if (type == SmartConnectionType.XDItems || type == SmartConnectionType.XDSAT)
				return SmartConnectionServer.XDGC;

			return SmartConnectionServer.None;
		}
	}
}
