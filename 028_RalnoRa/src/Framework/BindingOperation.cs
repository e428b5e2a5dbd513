/*
 * Read-only description of a binding. It holds a source object, one of its property names and a
 * ModeOfBinding, plus an optional converter named by type-and-assembly text and a parameter for
 * it. The constructors chain down to the two-argument one, which checks the property name by
 * reflection.
 */
using System.Reflection;

namespace RalnoRa.Framework
{
    public class BindingOperation
    {
        object _source = null;
        string _propertyName = null;
        ModeOfBinding _bindingMode = ModeOfBinding.Default;
        string _converterNameWithAssemblyName = null;
        object _converterParameter = null;

        public BindingOperation(object source, string propertyName)
        {
            // When the source type has no public property of that name, Source and PropertyName
            // stay null while mode and converter are still set. A null Source therefore marks a
            // binding whose property wasn't found. A null source throws here.
            if (source.GetType().GetProperty(propertyName) != null)
            {
                this._source = source;
                this._propertyName = propertyName;
            }
        }

        public BindingOperation(object source, string propertyName, ModeOfBinding bindingMode)
            : this(source, propertyName)
        {
            this._bindingMode = bindingMode;
        }

        public BindingOperation(object source, string propertyName, string converterNameWithAssemblyName, object converterParameter, ModeOfBinding bindingMode)
            : this(source, propertyName, bindingMode)
        {
            this._converterNameWithAssemblyName = converterNameWithAssemblyName;
            this._converterParameter = converterParameter;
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

        public string ConverterNameWithAssemblyName
        {
            get { return _converterNameWithAssemblyName; }
        }

        public object ConverterParameter
        {
            get { return _converterParameter; }
        }
    }
}
