#pragma warning disable 1591

namespace System.Runtime.CompilerServices
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Text;
	using global::System.Linq;

	[AttributeUsage(AttributeTargets.Module, 
		AllowMultiple = false, 
		Inherited = false)]
#if SYSTEM_RUNTIME_COMPILERSERVICES_PUBLIC
    public
#else
    internal
#endif
    sealed partial class RefSafetyRulesAttribute : Attribute
	{
		public readonly int Version;

		public RefSafetyRulesAttribute (int version)
		{
			Version = version;
		}
	}
}
