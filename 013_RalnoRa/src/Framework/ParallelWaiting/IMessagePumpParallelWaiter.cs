using System.ComponentModel;
using System.Threading.Tasks;

namespace RalnoRa.Framework.ParallelWaiting
{
	/// <summary>
	/// Waits for Task or backgroundWorker within the app's message pump.
	/// </summary>
	public interface IMessagePumpParallelWaiter
	{
		/// <summary>
		/// Waits for the given task to complete within the app's message pump.
		/// </summary>
		/// <typeparam name="TResult">
		/// The type of the result produced by the task.
		/// </typeparam>
		/// <param name="task">
		/// The task to wait for to complete within the app's message pump.
		/// </param>
		/// <returns>
		/// The result produced by the given <paramref name="task"/>.
		/// </returns>
		TResult WaitFor<TResult>(Task<TResult> task);

		/// <summary>
		/// Waits for the given task to complete within the app's message pump.
		/// </summary>
		/// <param name="task">
		/// The task to wait for to complete within the app's message pump.
		/// </param>
		void WaitFor(Task task);

		/// <summary>
		/// Waits for the given background worker to complete within the app's message pump.
		/// </summary>
		/// <typeparam name="TResult">
		/// The type of the result produced by the background worker thread.
		/// </typeparam>
		/// <param name="backgroundWorker">
		/// The background worker to wait for to complete within the app's message pump.
		/// </param>
		/// <returns>
		/// The result produced by the given <paramref name="backgroundWorker"/>.
		/// </returns>
		TResult WaitFor<TResult>(BackgroundWorker backgroundWorker);

		/// <summary>
		/// Waits for the given background worker to complete within the app's message pump.
		/// </summary>
		/// <param name="backgroundWorker">
		/// The background worker to wait for to complete within the app's message pump.
		/// </param>
		void WaitFor(BackgroundWorker backgroundWorker);
	}
}
