using Newtonsoft.Json;
using System;

using RalnoRa.Entities;

namespace RalnoRa.Entities
{
	/// <summary>
	/// Config record of one-time update scripts that have already run, stored as JSON under a fixed
	/// Id.
	/// </summary>
	public class UpdateScriptRunOnce:IConfig
	{
		public UpdateScriptRunOnce ()
		{
		}

		#region IConfig implementation

		public string Id {
			get {
				return "UPDATESCRIPTRUNONCE";
			}
		}

		public string SecondaryId {
			get {
				return string.Empty;
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether [update working documents 1 04].
		/// </summary>
		/// <value><c>true</c> if [update working documents 1 04]; otherwise, <c>false</c>.</value>
		public bool UpdateWorkingDocuments_1_04 { get; set; }

		/// <summary>
		/// Deserialize the specified objectString.
		/// </summary>
		/// <returns>The deserialize.</returns>
		/// <param name="objectString">Object string.</param>
		public bool Deserialize(string objectString)
		{
			UpdateScriptRunOnce updateScriptRunOnce;

			try{
				updateScriptRunOnce = JsonConvert.DeserializeObject<UpdateScriptRunOnce>(objectString);
			}
			catch(Exception)
			{
				return false;
			}
				
			if (updateScriptRunOnce != null) {
				this.UpdateWorkingDocuments_1_04 = updateScriptRunOnce.UpdateWorkingDocuments_1_04;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Serialize this instance.
		/// </summary>
		/// <returns>The serialize.</returns>
		public string Serialize()
		{
			if(this != null){
				return JsonConvert.SerializeObject(this);
			}

			return "";
		}

	}
}
