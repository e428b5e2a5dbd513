using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>How the value of a saved report parameter is given.</summary>
    public enum ParamDefaultValue
    {
        ProgramDefined,
        FixedValue,
        Constant,
        DateTimeFunction,
        FunctionParamSelectorValue
    }

    /// <summary>The saved value of one report parameter (of a scheduled report or a dashboard widget).</summary>
    public class ReportParameterConfig
    {
        public string ParameterName { get; set; }

        public Type ParameterType { get; set; }

        public ParamDefaultValue DefaultValueType { get; set; }

        public DateTimeFunctions DateTimeFunction { get; set; }

        public object Value { get; set; }
    }

    /// <summary>The saved parameter values of one report, by parameter name, kept under Id.</summary>
    public class ReportParametersConfig : IConfig
    {
        public ReportParametersConfig(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public string SecondaryId => string.Empty;

        public Dictionary<string, ReportParameterConfig> Configs { get; set; } = new Dictionary<string, ReportParameterConfig>();

        public string Serialize()
        {
            return JsonConvert.SerializeObject(Configs, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
        }

        public bool Deserialize(string objectString)
        {
            Configs = JsonConvert.DeserializeObject<Dictionary<string, ReportParameterConfig>>(objectString, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto })
                      ?? new Dictionary<string, ReportParameterConfig>();
            return true;
        }
    }
}
