using Newtonsoft.Json;

namespace RalnoRa.Utils
{
	/// <summary>
	/// Values are explicit integers, so renumbering changes the meaning of any stored value.
	/// </summary>
	public enum UserTaskGroup:int
	{
		MyTasks			= 0,		//Tasks in progress for my dep. and my name
		AllTasks		= 1,		//All the tasks for my dep.
		ByDepartment	= 2,		//Tasks for a specific dep.
		ByProject		= 3,		//Tasks for a specific project
		ByUser			= 4,		//Tasks for a user
	}
}
