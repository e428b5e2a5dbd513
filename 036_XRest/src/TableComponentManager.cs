/*
 * Forwards the source and member to the ListManager<object> base constructor with its third
 * argument fixed to true.
 */
namespace XRest {
	public class TableComponentManager : ListManager<object>	{
		
		public TableComponentManager(object source, string member) : base(source, member, true){ }
	}
}
