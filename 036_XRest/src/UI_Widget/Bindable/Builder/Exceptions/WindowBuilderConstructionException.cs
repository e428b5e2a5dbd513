/*
 * Defines an exception type that can be created with or without a message.
 */
using System;

namespace XRest.UI_Widget.Bindable.Builder.Exceptions
{
	public class WindowBuilderConstructionException : Exception
	{
		public WindowBuilderConstructionException()
		{
		}

		public WindowBuilderConstructionException(string message) : base(message)
		{
		}
	}
}
