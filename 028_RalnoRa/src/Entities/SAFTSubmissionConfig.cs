/*
 * Stores whether SAFT submission is active, plus its username and password, and converts them to
 * and from JSON under the fixed Id SAFTSUBMISSION.
 */
namespace RalnoRa.Entities
{
	using System;
	using Newtonsoft.Json;

	public class SAFTSubmissionConfig : IConfig
	{

		public SAFTSubmissionConfig() { }

		public string Id { get{ return "SAFTSUBMISSION"; } }

		public string SecondaryId { get{ return ""; } }

		public bool Active { get; set; }
		public string Username {get;set;}
		public string Password {get;set;}
			
		/// <summary>
		/// Returns false and leaves current values untouched when parsing throws or yields null, as
		/// for the JSON text null; otherwise copies all three settable values.
		/// </summary>
		public bool Deserialize(string objectString) {
			SAFTSubmissionConfig parse;
			try{
				parse = JsonConvert.DeserializeObject<SAFTSubmissionConfig>(objectString);
			}catch(Exception){ return false; }

			if (parse!=null) {
				this.Active = parse.Active;
				this.Username = parse.Username;
				this.Password = parse.Password;
				return true;
			} else return false;
		}

		public string Serialize() {
			return (this!=null? JsonConvert.SerializeObject(this): "");
		}
    }
}
