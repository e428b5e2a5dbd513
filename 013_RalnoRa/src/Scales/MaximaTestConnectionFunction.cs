/*
 * Tests whether a RubyMaxima scale answers by reading its display with MaximaManager.ReadDisplay.
 * HandleResponse judges only the returned status code, and the display content is discarded.
 * Success shows a translated confirmation through MessageDispatcher, while a rejected code shows
 * the error dialog.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Scales
{
	public class MaximaTestConnectionFunction : IListableScaleFunction, IScaleFunction
	{
		private string _extraData;

		public string Id => "MaximaTestConnectionFunction";

		public string Name => Language.Translate(45641);

		public string Description => Language.Translate(45642);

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
			try
			{
				maximaManager.ReadDisplay(out response);
			}
			catch (Exception)
			{
				// The exception itself is dropped. The response gets only a generic translated
				// error, and the dialog below is skipped.
				functionResponse.AppendError(Language.Translate(45643));
				return functionResponse;
			}
			if (!maximaManager.HandleResponse(response))
			{
				// The numeric code is appended to the translated text, so the dialog shows which
				// code was returned.
				functionResponse.AppendError(Language.Translate(41830) + response);
			}
			if (!functionResponse.Success)
			{
				functionResponse.ShowErrorMessage(showMessage: true, writeLog: false);
			}
			else
			{
				MessageDispatcher.ViewMessage(Language.Translate(41828), Language.Translate(41829));
			}
			return functionResponse;
		}
	}
}
