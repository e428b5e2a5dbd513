/*
 * Communicates a single section of a RubyMaxima scale, chosen by the section number in ExtraData,
 * which must be set before Execute. It finds the scale configuration in the driver, opens a
 * session, runs MaximaUtils.CommunicateSection and closes the session again.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Scales
{
	public class MaximaCommunicateFunction : IScaleFunction
	{
		private string _extraData;

		public string Id => "MaximaCommunicateFunction";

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
			return Communicate(scaleGuid);
		}

		private FunctionResponse<ScaleResponse> Communicate(Guid scaleGuid)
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
			bool maximaOpened = false;
			try
			{
				bool sectionCommunicated = false;
				// Null ExtraData converts to 0. Non-numeric text throws a FormatException, which
				// the catch below handles before any session is opened.
				int sectionNumber = Convert.ToInt32(_extraData);
				// First throws when no section has this number. This also happens before the
				// session opens, so nothing needs closing.
				ScaleSection sectionConfiguration = scaleConfiguration.ListSections.First((ScaleSection x) => x.SectionNumber == sectionNumber);
				if (!MaximaUtils.InitMaxima(scaleConfiguration))
				{
					functionResponse.AppendError(Language.Translate(45640));
					return functionResponse;
				}
				maximaOpened = true;
				// The section's response replaces the whole result, so its success decides the
				// outcome.
				functionResponse = MaximaUtils.CommunicateSection(sectionConfiguration, scaleConfiguration, out sectionCommunicated);
				maximaOpened = false;
				MaximaUtils.CloseMaxima(scaleConfiguration);
				if (sectionCommunicated)
				{
					functionResponse.ResponseData = new ScaleResponse
					{
						Data = Language.Translate(41197),
						DataType = typeof(string)
					};
				}
			}
			catch (Exception ex)
			{
				functionResponse.AppendError(ex.ToString());
				// This close call is not wrapped, so an exception from it leaves Execute.
				if (maximaOpened)
					MaximaUtils.CloseMaxima(scaleConfiguration);
			}
			return functionResponse;
		}
	}
}
