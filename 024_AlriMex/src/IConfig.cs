/*
 * Contract for settings objects with two ids that convert to and from a string.
 */
using System;

namespace AlriMex {
	public interface IConfig
	{
		string Id { get; }
		string SecondaryId { get; }

		string Serialize();

		Boolean Deserialize(string objectString);

	}
}
