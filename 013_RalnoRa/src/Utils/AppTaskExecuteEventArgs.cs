/*
 * Event data pairing a task fixed at construction with a result and an exception, both null until
 * set.
 */
using System;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
	public class AppTaskExecuteEventArgs : EventArgs
	{
		private BaseAppTask _appTask;
		private object _result;
		private Exception _error;
		public AppTaskExecuteEventArgs(BaseAppTask appTask)
		{
			_appTask = appTask;
		}

		public BaseAppTask AppTask
		{
			get { return _appTask; }
		}

		/// <summary>
		/// Typed as object, so readers must cast it.
		/// </summary>
		public object Result
		{
			get { return _result; }
			set { _result = value; }
		}

		public Exception Error
		{
			get { return _error; }
			set { _error = value; }
		}
	}
}
