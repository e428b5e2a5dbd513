/*
 * Carries the new and old values of an edit change; only NewValue can be reassigned after
 * construction.
 */
using System;

namespace XRest
{
	public class EditValueChangedEventArgs : EventArgs
	{
		public EditValueChangedEventArgs(object newValue, object oldValue)
		{
			NewValue = newValue;
			OldValue = oldValue;
		}

		public object NewValue { get; set; }

		public object OldValue { get; }
	}
}
