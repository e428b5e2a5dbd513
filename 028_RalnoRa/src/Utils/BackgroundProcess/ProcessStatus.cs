namespace RalnoRa.Utils.BackgroundProcess
{
	/// <summary>
	/// Flags for process status
	/// </summary>
	public enum ProcessStatus
    {
		/// <summary>
		/// New, this process hasn't been registered yet.
		/// </summary>
		New = 0,
		/// <summary>
		/// Registered, this process has benn registered in the controller.
		/// </summary>
		Registered = 1,
		/// <summary>
		/// Running, this process is running.
		/// </summary>
		Running = 2,
		/// <summary>
		/// Finish, this process has finished its job.
		/// </summary>
		Finish = 3,
		/// <summary>
		/// Canceled, the process has been canceled.
		/// </summary>
		Canceled = 4
    }
}
