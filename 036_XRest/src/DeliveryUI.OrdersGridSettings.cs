/*
 * Defines the delivery orders grid layout: the grid's fixed look, a default list of twenty
 * columns, and working and print column lists that can be saved. The constructor builds the
 * defaults and copies them into the working list. It then hands this object to a ConfigProvider,
 * which may load stored values over those defaults. Through IConfig, the class gives an identity
 * that varies by program mode and terminal, plus a JSON form holding both column lists, so Save
 * and the load step round-trip the layout.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;

#endregion

namespace XRest
{
    public partial class DeliveryUI
    {
        private sealed partial class DeliveryOrdersGridSettings : IConfig
        {
            public DeliveryOrdersGridSettings()
            {
                // Sizes are passed through ViewUtils.scale so the header and rows follow the
                // display scale. The header is then twice the scaled header font size high.
                int fontSize = ViewUtils.scale(12);
                int rowSize = ViewUtils.scale(15);

                // RowHeight is the scaled row size times 1.6, rounded up to a whole number. For
                // example, a scaled size of 15 gives 24.0 and so 24, while 16 gives 25.6 and so
                // 26.
                _gridSettings = new XDctrGridView.settings
                {
                    Title = "DeliveryOrders",
                    HeaderFontSize = fontSize,
                    HeaderHeight = fontSize * 2,
                    RowFontSize = rowSize,
                    RowHeight = int.Parse(Math.Ceiling(rowSize * 1.6).ToString()),
                    HighlightCellColor = new Gdk.Color(255, 255, 0),
                    ShowGridLines = TreeViewGridLines.None,
                    CanResizeColumns = true,
                    CanFilter = false
                };

                // The capacity of 20 matches the twenty entries below. Each column is keyed by the
                // name string passed to Settings, and the captions come from numeric translation
                // ids.
                _gridDefaultViewColumns = new List<XDctrGridViewColumn.Settings>(20)
                {
                    new XDctrGridViewColumn.Settings("Type")
                    {
                        // The date and date-time columns share a translated caption. The date-time
                        // one adds "2" so the two can be told apart.
                        Caption = RalnoRa.Utils.Localization.Language.Translate(40592),
                        MinWidth = ViewUtils.scale(70)
                    },
                    new XDctrGridViewColumn.Settings("IsDeliveryString")
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(322),
                        MinWidth = ViewUtils.scale(70)
                    },
                    new XDctrGridViewColumn.Settings("DocOrderNumber")
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(20044),
                        MinWidth = ViewUtils.scale(70),
                        HorizontalAlignment = XDctrGridViewColumn.HAlignment.center
                    },
                    new XDctrGridViewColumn.Settings("ExternalOrderDisplayId", false, false)
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(40674),
                        MinWidth = ViewUtils.scale(70),
                        HorizontalAlignment = XDctrGridViewColumn.HAlignment.center
                    },
                    new XDctrGridViewColumn.Settings("OrderId", false, false)
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(40673),
                        MinWidth = ViewUtils.scale(70),
                        HorizontalAlignment = XDctrGridViewColumn.HAlignment.center
                    },
                    new XDctrGridViewColumn.Settings("TotalValue")
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(14239),
                        MinWidth = ViewUtils.scale(110),
                        Format = RalnoRa.Utils.GlobalVars.GlobalCurrency.MaskCurrency(false),
                        HorizontalAlignment = XDctrGridViewColumn.HAlignment.center
                    },
                     new XDctrGridViewColumn.Settings("BoardNumber", false, false)
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(20039),
                        MinWidth = ViewUtils.scale(110)
                    },
                    new XDctrGridViewColumn.Settings("CustomerName")
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(4235),
                        MinWidth = ViewUtils.scale(220)
                    },
                    new XDctrGridViewColumn.Settings("CustomerAddress")
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(4304),
                        MinWidth = ViewUtils.scale(200)
                    },
                    new XDctrGridViewColumn.Settings("CustomerPhone")
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(4310),
                        MinWidth = ViewUtils.scale(120),
                        HorizontalAlignment = XDctrGridViewColumn.HAlignment.center
                    },
                    new XDctrGridViewColumn.Settings("OrderDate")
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(20217),
                        MinWidth = ViewUtils.scale(80),
                        Format = "HH:mm"
                    },
                    new XDctrGridViewColumn.Settings("OrderDateTime")
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(20217)+ "2",
                        MinWidth = ViewUtils.scale(80),
                        Format = "dd-MM-yyyy HH:mm"
                    },
                    new XDctrGridViewColumn.Settings("SessionDate", false)
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(42896),
                        MinWidth = ViewUtils.scale(80),
                        Format = "HH:mm"
                    },
                    new XDctrGridViewColumn.Settings("SessionDateTime", false)
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(42900),
                        MinWidth = ViewUtils.scale(80),
                        Format = "dd-MM-yyyy HH:mm"
                    },
                    new XDctrGridViewColumn.Settings("DeliveryStatusString", false)
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(14544),
                        MinWidth = ViewUtils.scale(80),
                        Format = "dd-MM-yyyy HH:mm"
                    },
                    new XDctrGridViewColumn.Settings("DeliveryDate")
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(20278),
                        MinWidth = ViewUtils.scale(80),
                        Format = "HH:mm"
                    },
                    new XDctrGridViewColumn.Settings("DeliveryDateTime")
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(20278)+ "2",
                        MinWidth = ViewUtils.scale(80),
                        Format = "dd-MM-yyyy HH:mm"
                    },
                    new XDctrGridViewColumn.Settings("EmployeeName")
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(20040),
                        MinWidth = ViewUtils.scale(120)
                    },
                    new XDctrGridViewColumn.Settings("DeliveryEmployeeName")
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(20221),
                        MinWidth = ViewUtils.scale(120)
                    },
                    new XDctrGridViewColumn.Settings("PlatformExtraInfo")
                    {
                        Caption = RalnoRa.Utils.Localization.Language.Translate(46406),
                        MinWidth = ViewUtils.scale(120)
                    },

                };

                // The working list starts as a clone of each default entry. This leaves the
                // original defaults list in place behind ColumnsDefaultSettings.
                ColumnsSettings = _gridDefaultViewColumns.Select(x => x.Clone()).ToList();

                _configProvider = new ConfigProvider();
                // Get runs last, after every default is in place, so anything it loads into this
                // object lands on top of the defaults rather than being overwritten by them.
                _configProvider.Get(this);
            }
            /// <summary>
            /// Exposes the settings object built in the constructor.
            /// </summary>
            public XDctrGridView.settings GridSettings => _gridSettings;

            /// <summary>
            /// Returns the defaults list itself rather than a copy, so a caller that edits it
            /// changes the defaults.
            /// </summary>
            public List<XDctrGridViewColumn.Settings> ColumnsDefaultSettings => _gridDefaultViewColumns;

            /// <summary>
            /// The setter replaces the whole list reference, which Serialize then reads.
            /// </summary>
            public List<XDctrGridViewColumn.Settings> ColumnsSettings
            {
                get => _gridViewColumns;
                set => _gridViewColumns = value;
            }
            /// <summary>
            /// The print list is set here or by Deserialize; this constructor does not fill it.
            /// </summary>
            public List<XDctrGridViewColumn.Settings> ColumnsPrintSettings
            {
                get => _gridPrintColumns;
                set => _gridPrintColumns = value;
            }
            /// <summary>
            /// Passes this object back to the same provider used in the constructor.
            /// </summary>
            public void Save()
            {
                this._configProvider.Save(this);
            }

            /// <summary>
            /// The id is built from the runtime type name, plus a suffix only in POS mode. In POS
            /// mode it reads "XDGridColumnsSettings_DeliveryOrdersGridSettings_POS"; otherwise the
            /// "_POS" suffix is left off.
            /// </summary>
            public string Id => $"XDGridColumnsSettings_{GetType().Name}{(SolroMex.XDProgram == XDProg.POS ? "_POS" : "")}";

            /// <summary>
            /// Keyed by terminal number, so each terminal can keep its own layout.
            /// </summary>
            public string SecondaryId => IniFile.Terminal.ToString();

            public string Serialize()
            {
                // Both lists go into one XDGridConfig, so the working and print layouts are stored
                // and restored together.
                return JsonConvert.SerializeObject(new XDGridConfig(ColumnsSettings, ColumnsPrintSettings));
            }

            public bool Deserialize(string objectString)
            {
                try
                {
                    // GetGridColumns writes the two fields through ref, and its result is returned
                    // as is. If the text is "null", DeserializeObject returns null and the call
                    // throws, which lands in the catch below.
                    return JsonConvert.DeserializeObject<XDGridConfig>(objectString).GetGridColumns(ref _gridViewColumns, ref _gridPrintColumns);
                }
                catch
                {
                    // Any failure, such as malformed JSON, is reported as false instead of thrown,
                    // so a bad stored value cannot break the constructor's load.
                    return false;
                }
            }
        }

    }
}
