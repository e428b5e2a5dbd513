using System;

namespace RalnoRa.Entities
{
	/// <summary>
	/// Points a class at another type whose registered extra tables are used when its own name has
	/// none.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class ExtendableObjectEquivalentAttribute : Attribute
	{
		private Type _t;

		public ExtendableObjectEquivalentAttribute(Type t)
		{
			_t = t;
		}

		public Type EquivalentType
		{
			get
			{
				return _t;
			}
		}
	}
}
