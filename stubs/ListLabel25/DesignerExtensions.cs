// Stand-in for combit List & Label 25's designer functions (see ListLabel.cs): functions a layout's formulas call,
// evaluated by the program's handler.
using System;
using System.Collections.Generic;

namespace evrilix.ListLabel25.DesignerExtensions
{
    public class DesignerFunctionParameter
    {
        public DesignerFunctionParameter(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public LlParamType Type { get; set; }
        public string Description { get; set; }
    }

    public class EvaluateFunctionEventArgs : EventArgs
    {
        public object Parameter1 { get; set; }
        public object Parameter2 { get; set; }
        public object Parameter3 { get; set; }
        public object Parameter4 { get; set; }
        public object ResultValue { get; set; }
    }

    public class DesignerFunction
    {
        public string FunctionName { get; set; }
        public string Description { get; set; }
        public string GroupName { get; set; }
        public int MinimalParameters { get; set; }
        public int MaximumParameters { get; set; }
        public DesignerFunctionParameter Parameter1 { get; set; }
        public DesignerFunctionParameter Parameter2 { get; set; }
        public DesignerFunctionParameter Parameter3 { get; set; }
        public DesignerFunctionParameter Parameter4 { get; set; }
        public LlParamType ResultType { get; set; }

        public event EventHandler<EvaluateFunctionEventArgs> EvaluateFunction;
    }

    public class DesignerFunctionCollection : List<DesignerFunction>
    {
    }
}
