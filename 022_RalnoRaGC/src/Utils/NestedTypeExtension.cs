/*
 * Lets XAML name a nested type as "Outer+Inner". The part before the '+' is resolved through the
 * XAML type resolver, and the nested type is looked up in that type's assembly. Any failure makes
 * it return null.
 */
using System;
using System.Windows.Markup;

namespace RalnoRa.GC.Utils
{
    public class NestedTypeExtension : TypeExtension
    {
        public NestedTypeExtension()
        {
        }

        public NestedTypeExtension(string typeName)
        {
            TypeName = typeName;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                var resolver = (IXamlTypeResolver)serviceProvider.GetService(typeof(IXamlTypeResolver));
                // Splits at the first '+': "Outer+Inner" resolves "Outer", then asks for
                // "Namespace.Outer+Inner" by full name.
                int lastIndex = TypeName.IndexOf('+');

                if (lastIndex < 0)
                {
                    return resolver.Resolve(TypeName);
                }

                Type type = resolver.Resolve(TypeName.Substring(0, lastIndex));
                return type.Assembly.GetType(type.FullName + "+" + TypeName.Substring(lastIndex + 1));
            }
            catch
            {
                return null;
            }
        }
    }
}
