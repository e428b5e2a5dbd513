/*
 * Pivot grid data source: a settable field list, the values, and a Refresh call.
 */
using System.Collections;
using System.Collections.Generic;

namespace RalnoRa.Framework
{
	public interface IPivotGridDataAcess
	{
		List<PivotGridField> Fields { get; set; }

		IList Values { get; }

		void Refresh ();

	}
}
