/*
 * Modal dialog that asks for a value for each report parameter in a list, one labelled row per
 * parameter, using a date picker or a text entry chosen by the parameter's Type. The widgets write
 * into each DynamicParameter's Value as the user edits. The caller's objects therefore already
 * hold the values when OK raises ParametersSetted, responds Ok and destroys the dialog. A null or
 * empty list builds nothing and destroys the dialog at once.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class ReportsDynamicParametersUI : Dialog
	{
		public class DynamicParameter
		{
			string name;
			DynamicParameterEnum type;
			string value;

			public string Name
			{
				get
				{
					return name;
				}
				set
				{
					name = value;
				}
			}

			public DynamicParameterEnum Type
			{
				get
				{
					return type;
				}
				set
				{
					type = value;
				}
			}

			public string Value
			{
				get
				{
					return value;
				}
				set
				{
					this.value = value;
				}
			}

			public DynamicParameter(string name, DynamicParameterEnum type)
			{
				this.name = name;
				this.type = type;
			}
		}
		public enum DynamicParameterEnum { DATE_PARAMETER, TEXT_PARAMETER };

		int WINDOW_WIDTH = ViewUtils.scale(300);
		/// <summary>
		/// Per-parameter height unit, which the constructor replaces with the full window height.
		/// </summary>
		int WINDOW_HEIGHT = ViewUtils.scale(100);

		Fixed mainFixed;
		List<DynamicParameter> dynamicParameters;

		public delegate void ParametersSettedHandler();
		public event ParametersSettedHandler ParametersSetted;

		public ReportsDynamicParametersUI(Window parent, List<DynamicParameter> dynamicParameters)
		{
			Modal = true;
			Parent = parent;
			TransientFor = parent;
			WindowPosition = WindowPosition.CenterAlways;
			Decorated = false;

			if (dynamicParameters != null && dynamicParameters.Count > 0)
			{
				this.dynamicParameters = dynamicParameters;
				// The height grows with the parameter count plus a 20 margin. For example, three
				// parameters with scale(100) returning 100 give 320.
				WINDOW_HEIGHT = (dynamicParameters.Count * WINDOW_HEIGHT) + 20;
				// UIInitialize must run first because UIInsertDynamicParameters puts its rows into
				// the mainFixed it creates.
				UIInitialize();
				UIInsertDynamicParameters(dynamicParameters);
				ShowAll();
			}
			else
				Destroy();
		}

		private void UIInsertDynamicParameters(List<DynamicParameter> dynamicParameters)
		{
			VBox mainVbox = new VBox();
			mainVbox.WidthRequest = WINDOW_WIDTH;
			mainVbox.BorderWidth = 10;

			HBox hbox = null;
			foreach (DynamicParameter d in dynamicParameters)
			{
				hbox = new HBox();
				hbox.BorderWidth = 10;
				hbox.WidthRequest = WINDOW_WIDTH;

				Label newLabel = new Label(d.Name);
				SkinUtilsUI.Font.SetLabelFont(newLabel, true, SkinUtilsUI.Font.FontSize.Paragraph1);
				newLabel.WidthRequest = 100;
				newLabel.Xalign = 0;
				hbox.PackStart(newLabel);

				Widget dataTypeWidget = DynamicParameterUtil.GenerateDataTypeWidget(d);
				hbox.PackStart(dataTypeWidget);

				mainVbox.PackStart(hbox);
			}
			XDctrButtonWT accept = new XDctrButtonWT(ButtonType.Ok);
			accept.Text = Language.Translate(41494);
			XDctrButtonWT cancel = new XDctrButtonWT(ButtonType.Cancel);
			cancel.Text = Language.Translate(33142);

			accept.Clicked += (XDctrButtonWT sender) =>
			{
				// Subscribers run before the dialog is destroyed and read the values already
				// stored in the parameters.
				if (ParametersSetted != null)
					ParametersSetted();
				Respond(ResponseType.Ok);
				this.Destroy();
			};

			cancel.Clicked += (XDctrButtonWT sender) =>
			{
				Respond(ResponseType.Cancel);
				this.Destroy();
			};

			hbox = new HBox();
			hbox.PackEnd(cancel, false, false, 5);
			hbox.PackEnd(accept, false, false, 5);
			mainVbox.PackEnd(hbox, false, false, 5);

			mainFixed.Put(mainVbox, 0, 0);
		}

		private void UIInitialize()
		{
			this.Title = "";
			mainFixed = new Fixed();
			mainFixed.WidthRequest = WINDOW_WIDTH + 20;
			mainFixed.HeightRequest = WINDOW_HEIGHT;
			WidthRequest = WINDOW_WIDTH + 20;
			HeightRequest = WINDOW_HEIGHT;
			mainFixed.BorderWidth = 10;
			mainFixed.Add(new Label("Parametros") { Xalign = 0 });

			SkinUtilsUI.Background.SetFixedBackgroundColor(mainFixed, WINDOW_WIDTH + 20, WINDOW_HEIGHT);

			this.VBox.PackStart(mainFixed);
		}

		public class DynamicParameterUtil
		{
			public static Widget GenerateDataTypeWidget(DynamicParameter parameter)
			{
				Widget widget = null;

				// Any Type other than DATE_PARAMETER gets a plain text entry.
				if (parameter.Type == DynamicParameterEnum.DATE_PARAMETER)
				{
					widget = new XDctrDateCalendarWT();
					widget.HeightRequest = 40;
					(widget as XDctrDateCalendarWT).Value = DateTime.Now;
					// Value is preset to today, so an untouched picker still yields a value. Both
					// date paths store it as yyyy-MM-dd wrapped in single quotes.
					parameter.Value = "'" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
					(widget as XDctrDateCalendarWT).DateChanged += ((DateTime date) =>
					{
						parameter.Value = "'" + (widget as XDctrDateCalendarWT).Value.ToString("yyyy-MM-dd") + "'";
					});
				}
				else
				{
					widget = new Entry();
					widget.HeightRequest = 40;
					// An untouched entry yields two single quotes, an empty quoted value.
					parameter.Value = "''";
					(widget as Entry).Changed += ((x, y) =>
						{
							// Embedded single quotes are doubled before wrapping. For example,
							// typing it's stores 'it''s'.
							parameter.Value = "'" + ((widget as Entry).Text ?? "").Replace("'", "''") + "'";
						});
				}

				return widget;
			}
		}
	}
}
