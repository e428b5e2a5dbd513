/*
 * Communicates every configured section of one RubyMaxima scale within a single session, opened by
 * MaximaUtils.InitMaxima and closed by CloseMaxima. Failed sections are merged into the overall
 * response and the loop continues. An exception ends the loop and is appended as an error, and the
 * session is closed only while maximaOpened shows it is still open.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Scales
{
	public class MaximaCommunicateAllFunction : IListableScaleFunction, IScaleFunction
	{
		private string _extraData;

		public string Id => "MaximaCommunicateAllFunction";

		public string Name => Language.Translate(45638);

		public string Description => Language.Translate(45639);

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
			return CommunicateAll(scaleGuid);
		}

		private FunctionResponse<ScaleResponse> CommunicateAll(Guid scaleGuid)
		{
			// Starts as success, and failed sections only add errors to it.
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
				// Each CommunicateSection call overwrites this flag, so after the loop it reflects
				// only the last section.
				bool sectionCommunicated = false;
				if (!MaximaUtils.InitMaxima(scaleConfiguration))
				{
					functionResponse.AppendError(Language.Translate(45640));
					// Returns without closing, since no session was opened.
					return functionResponse;
				}
				maximaOpened = true;
				FunctionResponse<ScaleResponse> sectionResponse = new FunctionResponse<ScaleResponse>();
				// An empty section list leads to a closed session and a success response with no
				// data.
				foreach (ScaleSection listSection in scaleConfiguration.ListSections)
				{
					sectionResponse = MaximaUtils.CommunicateSection(listSection, scaleConfiguration, out sectionCommunicated);
					if (!sectionResponse.Success)
					{
						functionResponse.Merge(sectionResponse);
					}
				}
				// Reached only when no section threw; on an exception the catch closes the
				// session instead.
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
				if (maximaOpened)
				{
					// A failing close is recorded as well, and the error from the original
					// exception is kept.
					try
					{
						MaximaUtils.CloseMaxima(scaleConfiguration);
					}
					catch (Exception closeEx)
					{
						functionResponse.AppendError(closeEx.ToString());
					}
				}
			}
			return functionResponse;
		}
	}
}
