/*
 * Collects the look of a skin: a name, a creator, a font name and two font colors, a label offset
 * kept between 0 and 20, and three nested groups of colors for boxes, buttons and messages. Each
 * group is created with its built-in colors the first time SkinBox, SkinButton or SkinMessage is
 * read, and each nested constructor holds the default palette for its group. Colors are built from
 * red, green and blue components in the 0–255 range.
 */
using System;
using System.Windows.Forms;
using Gdk;

namespace XRest
{
	/// <summary>
	/// Objeto que define as constantes para serem utilizadas na skin
	/// </summary>
	public class SkinBE
	{
		private string skinName;
		/// <summary>
		/// Marked NonSerialized, so serializers that honor the attribute skip the path, and it has
		/// to be set again after loading.
		/// </summary>
		[NonSerialized]
		public string SkinPath;
		private string skinCreatorName;
		private string skinUri;			
		
		private int skinLabelOffset;
		private string skinFontName;
		private Gdk.Color skinFontColor;
		/// <summary>
		/// No constructor sets SkinFontColor2, so it keeps the default Gdk.Color value until it is
		/// assigned.
		/// </summary>
		private Gdk.Color skinFontColor2;
		
		private Box box;
		private Button button;
		private Message message;
		
		public int LabelOffset {
			get { return skinLabelOffset; }
			// Out-of-range values are clamped rather than rejected: 35 is stored as 20 and -4 as
			// 0.
			set { if(value > 20)
					skinLabelOffset = 20;
				  else if(value < 0)
					skinLabelOffset = 0;
				  else
					skinLabelOffset = value; }
		}
				
		public string SkinName {
			get { return skinName; }
			set { skinName = value; }
		}
		
		public string SkinUri {
			get { return skinUri; }
			set { skinUri = value; }
		}
		
		public string SkinCreatorName {
			get { return skinCreatorName; }
			set { skinCreatorName = value; }
		}
		
		public Box SkinBox {
			// Created on first read and then cached, so setting null makes the next read build a
			// fresh Box with the default colors. SkinButton and SkinMessage work the same way.
			get { return (box == null) ? box = new Box() : box; }
			set { box = value; }
		}
		
		public Button SkinButton {
			get { return (button == null) ? button = new Button() : button; }
			set { button = value; }
		}
		
		public Message SkinMessage {
			get { return (message == null) ? message = new Message() : message; }
			set { message = value; }
		}
		
		public string SkinFontName {
			get { return skinFontName; }
			set { skinFontName = value; }
		}
		
		public Gdk.Color SkinFontColor {
			get { return skinFontColor; }
			set { skinFontColor = value; }
		}

		public Gdk.Color SkinFontColor2 {
			get { return skinFontColor2; }
			set { skinFontColor2 = value; }
		}
		
		public SkinBE()
		{
			SkinName = "Base";
			SkinCreatorName = "Skin Team";
			SkinFontName = "Trebuchet MS";
			SkinFontColor = new Gdk.Color (255, 255, 255);
			LabelOffset = 0;
		}
		
		/// <summary>
		/// Does not set LabelOffset, which therefore keeps its field default of 0 without passing
		/// through the clamping setter.
		/// </summary>
		public SkinBE (string skinName, string ownerName)
		{
			SkinName = skinName;
			SkinCreatorName = ownerName;
			SkinFontName = "Trebuchet MS";
			SkinFontColor = new Gdk.Color (255, 255, 255);
		}
		
		/// <summary>
		/// Runs the two-argument constructor first and then stores skinPath; this is the only
		/// constructor that sets SkinPath.
		/// </summary>
		public SkinBE (string skinName, string ownerName, string skinPath) : this (skinName, ownerName)
		{
			SkinPath = skinPath;
		}
		
		public class Message
		{
			public Gdk.Color InformationColor;
			public Gdk.Color ErrorColor;
			public Gdk.Color ExclamationColor;
			public Gdk.Color QuestionColor;
			public Gdk.Color SuccessColor;
			
			public Message ()
			{
				InformationColor = new Gdk.Color (0, 147, 204);
				ErrorColor = new Gdk.Color (153, 0, 0);
				ExclamationColor = new Gdk.Color (225, 159, 0);
				QuestionColor = new Gdk.Color (0, 147, 204);
				SuccessColor = new Gdk.Color (62, 145, 0);
			}
		}
		
		public class Box
		{
			public Gdk.Color BackgroundColor;
			public Gdk.Color ForegroundColor;
			public Gdk.Color BorderColor;
			public string BackgroundImage;
			
			public Box ()
			{
				BackgroundColor = new Gdk.Color (27, 179, 224);
				ForegroundColor = new Gdk.Color (4, 120, 170);
				BorderColor = new Gdk.Color (255, 255, 255);
			}
		}
		
		public class Button
		{			
			public Gdk.Color BorderColorMouseOut;
			public Gdk.Color LabelBackgroundColorMouseOut;
			public Gdk.Color LabelBackgroundColorMouseOut2;
			public Gdk.Color ImageBackgroundColorMouseOut;
			public Gdk.Color BorderColorMouseOver;
			public Gdk.Color LabelBackgroundColorMouseOver;
			public Gdk.Color LabelBackgroundColorMouseOver2;
			public Gdk.Color ImageBackgroundColorMouseOver;
			public Gdk.Color LabelFontColor;
			public Gdk.Color LabelFontColorOver;
			
			public Button ()
			{
				BorderColorMouseOut = new Gdk.Color (255, 255, 255);
				LabelBackgroundColorMouseOut = new Gdk.Color (0, 147, 204);
				LabelBackgroundColorMouseOut2 = new Gdk.Color (206, 98, 0);
				ImageBackgroundColorMouseOut = new Gdk.Color (24, 63, 92);
				LabelFontColor = new Gdk.Color (255, 255, 255);
				LabelFontColorOver = new Gdk.Color (0, 0, 0);
				BorderColorMouseOver = new Gdk.Color (200, 200, 200);
				LabelBackgroundColorMouseOver = new Gdk.Color (0, 100, 140);
				LabelBackgroundColorMouseOver2 = new Gdk.Color (149, 149, 149);
				ImageBackgroundColorMouseOver = new Gdk.Color (24, 63, 92);				
			}
		}
	}
}
