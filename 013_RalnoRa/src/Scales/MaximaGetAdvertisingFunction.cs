/*
 * Reads advertising data from a RubyMaxima scale through MaximaManager.GetAdvertising and returns
 * it as JSON. HandleResponse judges the returned status code. An accepted code also stores the
 * JSON in ExtraData, and any other code appends a translated error followed by the code. Failures
 * after the call are shown to the user without logging.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Scales
{
	public class MaximaGetAdvertisingFunction : IScaleFunction
	{
		private string _extraData;

		public string Id => "MaximaGetAdvertising";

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
			MaximaAdvertising maximaAdvertising = new MaximaAdvertising();
			try
			{
				maximaAdvertising = maximaManager.GetAdvertising(out response);
				// This is set before the status check, so the data is returned even when
				// HandleResponse rejects the code.
				functionResponse.ResponseData = new ScaleResponse
				{
					Data = JsonConvert.SerializeObject(maximaAdvertising),
					DataType = typeof(MaximaAdvertising)
				};
			}
			catch (Exception ex)
			{
				functionResponse.AppendError(ex.Message);
				// Returning here skips the error dialog, so an exception is reported only in the
				// response.
				return functionResponse;
			}
			if (maximaManager.HandleResponse(response))
			{
				_extraData = JsonConvert.SerializeObject(maximaAdvertising);
			}
			else
			{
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
