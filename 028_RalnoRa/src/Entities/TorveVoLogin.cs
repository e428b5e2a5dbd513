/*
 * Login input of user, password and application type, which
 * TorveVoServiceManager.MatchActiveCredentials passes to the account service.
 */
namespace RalnoRa.Entities
{
	public class TorveVoLogin
	{
		string user;
		string pass;
		int appType;

		public TorveVoLogin ()
		{
		}

		public string User
		{
			get { return user; }
			set { user = value; }
		}

		public string Pass
		{
			get { return pass; }
			set { pass = value; }
		}

		public int AppType
		{
			get { return appType; }
			set { appType = value; }
		}
	}
}
