/*
 * Holds the attributes of one button as read from an XML file, as plain auto-properties with no
 * logic of their own.
 */
using System;

namespace XRest
{
	/// <summary>
	/// It manipulate a button identified in XML files.
	/// Properties must be treated in functions who really read the XML.
	/// </summary>
	public class XmlButtonBE
	{
		public XmlButtonBE ()
		{
			// Numbers start at int.MinValue, the four edge values at uint.MaxValue and the strings
			// at String.Empty. Code that reads the XML can compare against these values to see
			// which attributes were never filled. FontColor starts as the zeroed default color.
			X = int.MinValue;
			Y = int.MinValue;
			PageNumber = int.MinValue;
			Left = uint.MaxValue;
			Right = uint.MaxValue;
			Top = uint.MaxValue;
			Bottom = uint.MaxValue;
			Id = String.Empty;
			Height = int.MinValue;
			Width = int.MinValue;
			Text = String.Empty;
			ItemId = String.Empty;
			Script = String.Empty;
			Function = String.Empty;
			Password = String.Empty;
			FontDescription = String.Empty;
			FontColor = new Gdk.Color ();
			Style = String.Empty;
			Image = String.Empty;
			Align = String.Empty;
			AlignImage = String.Empty;
			Parameter = String.Empty;
			ParameterPage = String.Empty;
		}
		
		public int X { get; set;}
		public int Y { get; set;}
		public int PageNumber { get; set;}
		public uint Left { get; set;}
		public uint Right { get; set;}
		public uint Top { get; set;}
		public uint Bottom { get; set;}
		public String Id { get; set;}
		public String Text { get; set;}
		public int Height { get; set;}
		public int Width { get; set;}
		public String ItemId { get; set;}
		public String Script { get; set;}
		public String Function { get; set;}
		public String Password { get; set;}
		public String FontDescription { get; set;}
		public Gdk.Color FontColor { get; set;}
		public String Style { get; set;}
		public String Image { get; set;}
		public String Align { get; set;}
		public String AlignImage { get; set;}
		public String Parameter { get; set;}
		public String ParameterPage { get; set;}
	}
}
