/*
 * Plain value record linking a customer key to a described file path.
 */
namespace RalnoRa.Business
{
	public struct CustomerFileAttachment
	{
		public string CustomerkeyId {get;set;}
		public string FileDescriptor {get;set;}
		public string FilePath {get;set;}
	}
}
