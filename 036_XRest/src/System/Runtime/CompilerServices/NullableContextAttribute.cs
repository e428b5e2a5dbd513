#pragma warning disable 1591

namespace System.Runtime.CompilerServices
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Text;
	using global::System.Linq;

    [AttributeUsage(AttributeTargets.Class |
		AttributeTargets.Delegate | 
		AttributeTargets.Interface | 
		AttributeTargets.Method | 
		AttributeTargets.Struct, 
		AllowMultiple = false, 
		Inherited = false)]
#if SYSTEM_RUNTIME_COMPILERSERVICES_PUBLIC
    public
#else
    internal
#endif
    sealed partial class NullableContextAttribute : Attribute
	{
		public readonly byte Flag;

		public NullableContextAttribute (byte flag)
		{
			Flag = flag;
		}
	}
}
