using System;
using System.Windows.Input;

namespace RalnoRa.Interfaces
{
	/// <summary>
	/// Interface for commands that results some value
	/// </summary>
	/// <typeparam name="T">Type of the command's result</typeparam>
	public interface ICommandWithResult<T> : ICommand
	{
		/// <summary>
		/// Gets the result of the attached event to this command
		/// </summary>
		T Result { get; }
	}
}
