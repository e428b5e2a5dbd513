using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// One report parameter in the parameter settings screen: how its default value is given
    /// (the program's, a fixed value or a date function) and the chosen date function.
    /// </summary>
    public class ReportParameterConfigHelper : BindableBase
    {
        private ParamDefaultValue _defaultValueType;

        public ReportParameterConfigHelper(ReportParameter parameter)
        {
            Parameter = parameter;
            FunctionParam = new ReportParameter<DateTimeFunctions> { Name = parameter.Name, Caption = parameter.Caption, Value = DateTimeFunctions.Today };
        }

        public ReportParameter Parameter { get; }

        /// <summary>The date function chosen for a date parameter, kept under the parameter's name.</summary>
        public ReportParameter<DateTimeFunctions> FunctionParam { get; }

        public ParamDefaultValue DefaultValueType
        {
            get { return _defaultValueType; }
            set { _defaultValueType = value; RaisePropertyChanged(nameof(DefaultValueType)); }
        }

        public DateTimeFunctions DateTimeFunction
        {
            get { return FunctionParam.Value; }
            set { FunctionParam.Value = value; }
        }

        public bool IsDateParameter => Parameter.ParameterType == typeof(Date) || Parameter.ParameterType == typeof(DateTime);

        /// <summary>A date function was chosen: the parameter takes the date it gives now.</summary>
        public void FunctionParamValueChanged()
        {
            DefaultValueType = ParamDefaultValue.DateTimeFunction;
            Parameter.SetParameterValue(Parameter.ParameterType == typeof(Date) ? (object)ReportUtils.GetDate(DateTimeFunction) : ReportUtils.GetDateTime(DateTimeFunction), true);
        }
    }

    /// <summary>
    /// The parameter settings of a report kept for a dashboard widget or a scheduled task: which
    /// parameters keep the program's default and which take a fixed value or a date function.
    /// </summary>
    public class ReportParameterConfigViewModel : BindableBase
    {
        private readonly ReportParametersConfig _config;
        private ReportParameterConfigHelper _selectedParameter;

        public ReportParameterConfigViewModel(List<ReportParameterConfigHelper> parameters)
        {
            Parameters = parameters;
        }

        public ReportParameterConfigViewModel(ReportBase report, string widgetId)
        {
            var info = UpdateWidgetParametersValues(report.ReportGuid, report.ParameterGroups, widgetId);
            _config = info.Item1;
            Parameters = info.Item2;
        }

        public List<ReportParameterConfigHelper> Parameters { get; }

        /// <summary>The choices of the screen's lists: how a default is given, the date functions.</summary>
        public Array DefaultValueTypes => Enum.GetValues(typeof(ParamDefaultValue));

        public Array DateTimeFunctions => Enum.GetValues(typeof(DateTimeFunctions));

        public ReportParameterConfigHelper SelectedParameter
        {
            get { return _selectedParameter; }
            set { _selectedParameter = value; RaisePropertyChanged(nameof(SelectedParameter)); }
        }

        /// <summary>
        /// The saved settings of a report's parameters (of one widget when widgetId is given, else
        /// those kept under reportGuid, as a scheduled task keeps them) applied to the parameters,
        /// with one helper for each named parameter.
        /// </summary>
        public static Tuple<ReportParametersConfig, List<ReportParameterConfigHelper>> UpdateWidgetParametersValues(string reportGuid, List<ReportParameterGroup> parameterGroups, string widgetId)
        {
            string key = string.IsNullOrEmpty(widgetId) ? reportGuid : "ReportParamConfig_widget_" + widgetId + "_" + reportGuid;
            ReportParametersConfig config = ReportGlobalVars.ParametersConfig.TryGetValue(key, out IConfig stored) ? stored as ReportParametersConfig : null;
            if (config == null)
            {
                config = new ReportParametersConfig(key);
                new ConfigProvider().Get(config);
                ReportGlobalVars.ParametersConfig[key] = config;
            }
            ReportManager.UpdateParametersFromConfig(config, parameterGroups);

            var helpers = new List<ReportParameterConfigHelper>();
            foreach (ReportParameter parameter in parameterGroups.Where(g => g.Parameters != null).SelectMany(g => g.Parameters).Where(p => p != null && p.Name != null))
            {
                var helper = new ReportParameterConfigHelper(parameter);
                if (config.Configs.TryGetValue(parameter.Name, out ReportParameterConfig saved))
                {
                    helper.DefaultValueType = saved.DefaultValueType;
                    helper.DateTimeFunction = saved.DateTimeFunction;
                }
                helpers.Add(helper);
            }
            return Tuple.Create(config, helpers);
        }

        /// <summary>The settings of the parameters that do not keep the program's default, by name.</summary>
        public Dictionary<string, ReportParameterConfig> GetParameterConfigs()
        {
            return Parameters.Where(p => p.DefaultValueType != ParamDefaultValue.ProgramDefined).ToDictionary(p => p.Parameter.Name, p => new ReportParameterConfig
            {
                ParameterName = p.Parameter.Name,
                ParameterType = p.Parameter.ParameterType,
                DefaultValueType = p.DefaultValueType,
                DateTimeFunction = p.DateTimeFunction,
                Value = p.Parameter.GetParameterValue()
            });
        }

        /// <summary>Keeps the settings; those of a report's widget or task are stored too.</summary>
        public void Save()
        {
            if (_config == null)
                return;
            _config.Configs = GetParameterConfigs();
            new ConfigProvider().Save(_config);
        }
    }
}
