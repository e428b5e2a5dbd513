/*
 * Holds a button grid's page, number, row and column counts and button size. Rows and columns
 * start at int.MinValue and both button sizes at 100.
 */
namespace XRest
{
	public class XmlButtonMatrixBE
	{
		public XmlButtonMatrixBE ()
		{
			PageNumber = 0;
			Rows = int.MinValue;
			Columns = int.MinValue;
			Number = 0;
			ButtonWidth = 100;
			ButtonHeight = 100;
		}
		
		public int PageNumber { get; set;}
		public int Rows { get; set;}
		public int Columns { get; set;}
		public int Number { get; set;}
		public int ButtonWidth { get; set;}
		public int ButtonHeight { get; set;}
	}
}
