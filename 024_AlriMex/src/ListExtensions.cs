using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriMex
{
	/// <summary>
	/// Copies of the cached lists, so callers can change what they get without touching the cache.
	/// </summary>
	public static class ListExtensions
	{
		/// <summary>A new list of copies of the items (null stays null).</summary>
		public static List<T> Clone<T>(this List<T> list) where T : ICloneable
		{
			return list?.Select(item => (T)item.Clone()).ToList();
		}
	}
}
