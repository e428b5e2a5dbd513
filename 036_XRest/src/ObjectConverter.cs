/*
 * Converts a comparable value to another type by turning it into a string and calling the target
 * type's TryParse(string, out T) through reflection, caching one Conversion per source and target
 * type pair so the lookup happens once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace XRest
{
    public static class ObjectConverter
    {
        private static Dictionary<Type, Dictionary<Type, Conversion>> _types = new Dictionary<Type, Dictionary<Type, Conversion>>();

        public static bool TryParse(IComparable value, Type type, out IComparable result)
        {
            Type type1 = value.GetType();
            if (!_types.ContainsKey(type1))
            {
                _types.Add(type1, new Dictionary<Type, Conversion>() { { type, new Conversion(type1, type) } });
            }
            else if (!_types[type1].ContainsKey(type))
                _types[type1].Add(type, new Conversion(type1, type));
            // Example: an int 42 with target typeof(double) creates or reuses the int to double
            // entry, which calls double.TryParse("42", out d) and yields 42.0.
            return _types[type1][type].TryParse(value, out result);
        }
        internal class Conversion
        {
            private Type _outType;
            private MethodInfo _method;
            internal Conversion(Type type1, Type type2)
            {
                _outType = type2;
                // Types without a TryParse(string, ref target) overload, such as string, leave
                // _method null.
                _method = type2.GetMethod("TryParse", new Type[]{typeof(string), _outType.MakeByRefType() });
            }
            internal bool TryParse(IComparable value, out IComparable result)
            {
                result = null;
                if (value != null)
                {
                    string intName = value.ToString();
                    if (_method != null)
                    {
                        // The default instance only confirms the target is IComparable; if not,
                        // false is returned with result null.
                        result = Activator.CreateInstance(_outType) as IComparable;
                        if (result != null)
                        {
                            object[] parameters = new object[] { intName, null };
                            // Reflection writes the out argument into parameters[1]; on a failed
                            // parse result keeps the default instance, such as 0 for int.
                            bool convert = (bool) _method.Invoke(null, parameters);
                            if(convert) {
                                result = parameters[1] as IComparable;
                            }
                            return convert;
                        }
                    }
                    else
                    {
                        if(typeof(String).Equals(_outType)) {
                            result = intName;
                            return true;
                        }
                    }
                } else {
                    // A null value converts to the target's default instance and counts as
                    // success.
                    result = Activator.CreateInstance(_outType) as IComparable;
                    return true;
                }
                return false;
            }
        }
    }
}
