#pragma warning disable 1591

namespace System.Runtime.CompilerServices
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text;
    using global::System.Linq;

    [AttributeUsage (AttributeTargets.Class |
                     AttributeTargets.Property |
                     AttributeTargets.Field |
                     AttributeTargets.Event |
                     AttributeTargets.Parameter |
                     AttributeTargets.ReturnValue |
                     AttributeTargets.GenericParameter,
                     AllowMultiple = false,
                     Inherited = false)]
#if SYSTEM_RUNTIME_COMPILERSERVICES_PUBLIC
    public
#else
    internal
#endif
    sealed partial class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte flag)
        {
            NullableFlags = new byte[] { flag };
        }

        public NullableAttribute(byte[] flags)
        {
            NullableFlags = flags;
        }
    }
}
