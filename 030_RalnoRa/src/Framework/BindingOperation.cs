/*
 * Holds the parts of a data binding as read-only values set once through the constructors: source
 * object, property name, mode, and an optional converter named by type and assembly together with
 * its parameter.
 */
namespace RalnoRa.Framework
{
    using System.Reflection;

    /// <summary>
    /// Wrapper class for convenient Binding operatoins.
    /// </summary>
    public class BindingOperation
    {
        object _source;
        string _propertyName;
        /// <summary>
        /// Stays Default unless the three- or five-argument constructor supplies a mode.
        /// </summary>
        ModeOfBinding _bindingMode=ModeOfBinding.Default;
        string _converterNameWithAssemblyName;
        object _converterParameter;

        /// <summary>
        /// Source and property name are kept only if the runtime type of source has a public
        /// property of that name. Otherwise both stay null while the chained constructors still
        /// record mode and converter, so callers should check Source before use. A null source
        /// throws at GetType.
        /// </summary>
        public BindingOperation(object source, string propertyName)
        {
            if (source.GetType().GetProperty(propertyName) != null)
            {
                _source = source;
                _propertyName = propertyName;
            }
        }

        public BindingOperation(object source, string propertyName, ModeOfBinding bindingMode)
            :this(source,propertyName)
        {
            _bindingMode = bindingMode;
        }

        public BindingOperation(object source, string propertyName, string converterNameWithAssemblyName, object converterParameter, ModeOfBinding bindingMode)
            : this(source, propertyName, bindingMode)
        {
            _converterNameWithAssemblyName = converterNameWithAssemblyName;
            _converterParameter = converterParameter;
        }

        public object Source
        {
            get { return _source; }
        }

        public string PropertyName
        {
            get { return _propertyName; }
        }

        public ModeOfBinding BindingMode
        {
            get { return _bindingMode; }
        }

        /// <summary>
        /// Name of the Converter Class Name and Assembly Name followed by comma (,)
        /// </summary>
        public string ConverterNameWithAssemblyName
        {
            get { return _converterNameWithAssemblyName; }
        }

        /// <summary>
        /// Optional Converter Paramter.
        /// </summary>
        public object ConverterParameter
        {
            get { return _converterParameter; }
        }
    }
}
