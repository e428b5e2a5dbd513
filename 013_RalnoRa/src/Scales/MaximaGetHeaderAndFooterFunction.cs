/*
 * Reads header data from a RubyMaxima scale through MaximaManager.GetHeader and returns it as JSON
 * typed as MaximaHeader. HandleResponse judges the returned status code. When the code is
 * accepted, the JSON is also kept in ExtraData for the caller; otherwise a translated message
 * followed by the code is appended. Errors other than an exception are shown in a dialog without
 * logging.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Scales
{
	public class MaximaGetHeaderAndFooterFunction : IScaleFunction
	{
		private string _extraData;

		public string Id => "MaximaGetHeaderAndFooter";

		public string ExtraData
		{
			get
			{
				return _extraData;
			}
			set
			{
				_extraData = value;
			}
		}

		public FunctionResponse<ScaleResponse> Execute(Guid scaleGuid)
		{
			FunctionResponse<ScaleResponse> functionResponse = new FunctionResponse<ScaleResponse>(success: true);
			ScaleConfiguration scaleConfiguration = new ScaleConfiguration();
			RubyMaxima driver = GenericScaleManager.GetDriver<RubyMaxima>();
			if (driver != null)
			{
				if (driver.ScalesSettings != null && driver.ScalesSettings.ContainsKey(scaleGuid))
				{
					scaleConfiguration = driver.ScalesSettings[scaleGuid];
				}
				else
				{
					functionResponse.AppendError(Language.Translate(45627));
					return functionResponse;
				}
			}
			else
			{
				functionResponse.AppendError(Language.Translate(45628));
				return functionResponse;
			}
			MaximaManager maximaManager = new MaximaManager(scaleConfiguration);
			int response = 0;
			MaximaHeader maximaHeader = new MaximaHeader();
			try
			{
				maximaHeader = maximaManager.GetHeader(out response);
				// This is filled before the code is checked, so it is present even when the code
				// is rejected.
				functionResponse.ResponseData = new ScaleResponse
				{
					Data = JsonConvert.SerializeObject(maximaHeader),
					DataType = typeof(MaximaHeader)
				};
			}
			catch (Exception ex)
			{
				functionResponse.AppendError(ex.Message);
				return functionResponse;
			}
			if (maximaManager.HandleResponse(response))
			{
				_extraData = JsonConvert.SerializeObject(maximaHeader);
			}
			else
			{
				// Example: code 3 appends the translated text followed by "3".
				functionResponse.AppendError(Language.Translate(41830) + response);
			}
			if (!functionResponse.Success)
			{
				functionResponse.ShowErrorMessage(showMessage: true, writeLog: false);
			}
			return functionResponse;
		}
	}
}
