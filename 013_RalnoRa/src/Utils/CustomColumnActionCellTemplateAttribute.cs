/*
 * Attribute holding a caller-supplied Action<object> callback, exposed through Parameters next to
 * a fixed template key.
 */
using System;
namespace RalnoRa.Utils
{
    public class CustomColumnActionCellTemplateAttribute : LinkCellTemplateAttribute
    {
        private Action<object> _action;
        private const string _dataTemplate = "cell_customcolumnaction";

        public CustomColumnActionCellTemplateAttribute(Action<object> action)
        {
            _action = action;
        }

        public override string DataTemplate => _dataTemplate;

        /// <summary>
        /// Returns the delegate itself, so consumers must cast Parameters back to
        /// Action&lt;object&gt;.
        /// </summary>
        public override object Parameters => _action;
    }
}
