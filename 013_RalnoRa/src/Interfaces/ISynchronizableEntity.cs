using System;

namespace RalnoRa.Interfaces
{
	/// <summary>
	/// Represents an entity with syncstamp
	/// </summary>
	public interface ISynchronizableEntity
	{
		/// <summary>
		/// Gets or sets the last consolidated syncstamp
		/// </summary>
		DateTime SyncStamp { get; set; }
	}
}
