#pragma warning disable 1591

namespace Microsoft.CodeAnalysis
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Text;
	using global::System.Linq;

#if SYSTEM_RUNTIME_COMPILERSERVICES_PUBLIC
    public
#else
    internal
#endif
    sealed class EmbeddedAttribute : Attribute
    {

    }
}
