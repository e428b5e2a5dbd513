/*
 * Holds the data of one room layout: an id, a name, a background image, the number that tables
 * start counting from, and two lists of placed items (tables and objects), each with a position,
 * size, image and rotation. The nested Table also keeps a balance, a total, an availability state
 * and a pair of login and logout dates, from which TimeElapse builds an hours:minutes text. Every
 * member is a plain field behind a get/set property with no checks, so callers fill and read them
 * directly.
 */
using System;
using System.Collections.Generic;
using Gdk;

namespace XRest
{
	public class RVCRoomBE
	{		
		public enum TableVisibleInfo
		{
			Description,
			Total,
			TimeElapsed,
			Employee
		}
		
		private int id;
		private string name;
		private string imageUri;
		private int tableStartNumber;
		private List <Table> tables;
		/// <summary>
		/// Inside this class the name Object means the nested RVCRoomBE.Object type below, not
		/// System.Object, so this list holds only room objects.
		/// </summary>
		private List <Object> objects;
		
		public int Id {
			get { return id; }
			set { id = value; }
		}
		
		public string ImageUri {
			get { return imageUri; }
			set { imageUri = value; }
		}
		
		public string Name {
			get { return name; }
			set { name = value; }
		}
		
		public int TableStartNumber { 
			get { return tableStartNumber; } 
			set { tableStartNumber = value; }
		}
		
		public List<Object> Objects {
			get { return objects; }
			set { objects = value; }
		}
		
		public List<Table> Tables {
			get { return tables; }
			set { tables = value; }
		}		
		
		/// <summary>
		/// Crates a new RVCRoom
		/// </summary>
		/// <param name="tables">All the tables of the room</param>
		/// <param name="name">The name of the room</param>
		/// <param name="objects">Objects inside the room</param>
		/// <param name="backgroundImageUri">Background image</param>
		/// <param name="tableStartNumber">How the numbers for the tables starts</param>
		public RVCRoomBE (int id, string name, List <Table> tables, List<Object> objects, string backgroundImageUri, int tableStartNumber)
		{
			// The lists are stored as the same references the caller passed, with no copy and no
			// null check, so later changes to them show through Tables and Objects.
			this.Id = id;
			ImageUri = backgroundImageUri;
			Name = name;
			Tables = tables;
			Objects = objects;
			TableStartNumber = tableStartNumber;
		}
		
		/// <summary>
		/// Can only be called from inside the class, and it leaves every field at its default: the
		/// lists are null and the numbers are 0.
		/// </summary>
		private RVCRoomBE ()
		{
			
		}
		
		public class Table
		{
			
			public enum AvailabilityEnum
			{
				OPEN,
				OCCUPPIED,
				CONSULT
			}
			
			private float balance;
			private int number;
			private string _description;
			private AvailabilityEnum availability;
			private int width;
			private int height;
			private int xPosition;
			private int yPosition;
			private string imageUri;
			private bool isRotated;
			private PixbufRotation rotation;
			private decimal _total;
			/// <summary>
			/// default(DateTime) is the not-set marker for both dates. They can only be written,
			/// through LoginDate and LogoutDate, and only TimeElapse reads them.
			/// </summary>
			private DateTime _loginDate;
			private DateTime _logoutDate;

			public AvailabilityEnum Availability {
				get { return availability; }
				set { availability = value; }
			}

			public PixbufRotation Rotation {
				get { return rotation; }
				set { rotation = value; }
			}

			public float Balance {
				get { return balance; }
				set { balance = value; }
			}

			public bool IsRotated {
				get { return isRotated; }
				set { isRotated = value; }
			}

			public int Height {
				get { return height; }
				set { height = value; }
			}

			public string ImageUri {
				get { return imageUri; }
				set { imageUri = value; }
			}

			public int Number {
				get { return number; }
				set { number = value; }
			}

			public string Description {
				get { return this._description; }
				set { this._description = value; }
			}
			
			public int Width {
				get { return width; }
				set { width = value; }
			}

			public int XPosition {
				get { return xPosition; }
				set { xPosition = value; }
			}

			public int YPosition {
				get { return yPosition; }
				set { yPosition = value; }
			}
			
			public int InitialUser { get; set; }
			
			public decimal Total {
				get { return this._total; }
				set { this._total = value; }
			}
			
			public string TimeElapse {
				// Gives empty text when neither date is set. While no logout is set, the span runs
				// from login to now with zero-padded hours, so a login at 10:05 with the time now
				// 12:30 gives "02:25". Once a logout is set, the span is logout minus login with
				// unpadded hours, so 09:00 to 11:07 gives "2:07". Only the Hours and Minutes parts
				// of the TimeSpan are used, so whole days are not shown.
				get { return (this._loginDate == default(DateTime) && this._logoutDate == default(DateTime))
                   ? ""
                   : ((this._logoutDate == default(DateTime)) 
                    ? DateTime.Now.Subtract(this._loginDate).Hours.ToString("00") + ":" + DateTime.Now.Subtract(this._loginDate).Minutes.ToString("00")
                    : this._logoutDate.Subtract(this._loginDate).Hours.ToString() + ":" +
                        this._logoutDate.Subtract(this._loginDate).Minutes.ToString("00"));
				}
			}
			
			public DateTime LoginDate {
				set { this._loginDate = value; }
			}
			
			public DateTime LogoutDate {
				set { this._logoutDate = value; }
			}
			
			/// <summary>
			/// Crates a new table with a background Image
			/// </summary>
			/// <param name="balance">Current balance</param>
			/// <param name="x">The x position inside the room</param>
			/// <param name="y">The y position inside the room</param>
			/// <param name="imageUri">The URI for the Table image</param>
			public Table (float balance, int x, int y, string imageUri, bool isRotated)
			{
				Balance = balance;
				// A new table always starts as OPEN with Number -1, so a number has to be assigned
				// afterwards. Width, Height, Rotation, Total and InitialUser keep their defaults.
				Availability = AvailabilityEnum.OPEN;
				XPosition = x;
				YPosition = y;
				ImageUri = imageUri;
				Number = -1;
				this.isRotated = isRotated;
			}
		
			private Table ()
			{
				
			}
		}
		
		public class Object
		{
			private string name;
			private int width;
			private int height;
			private int xPosition;
			private int yPosition;
			private string imageUri;
			private bool isRotated;
			
			private PixbufRotation rotation;
			
			public int Height {
				get { return height; }
				set { height = value;}
			}

			public string ImageUri {
				get { return imageUri; }
				set { imageUri = value;}
			}

			public bool IsRotated {
				get { return isRotated; }
				set { isRotated = value;}
			}

			public string Name {
				get { return name; }
				set { name = value;}
			}

			public int Width {
				get { return width; }
				set { width = value;}
			}
						
			public PixbufRotation Rotation {
				get { return rotation; }
				set { rotation = value;}
			}

			public int XPosition {
				get { return xPosition; }
				set { xPosition = value;}
			}

			public int YPosition {
				get { return yPosition; }
				set { yPosition = value;}
			}
			
			/// <summary>
			/// As with Table, size and Rotation are not taken here and stay at their defaults until
			/// set.
			/// </summary>
			public Object (string name, int x, int y, string imageUri, bool isRotated)
			{
				Name = name;
				XPosition = x;
				YPosition = y;
				ImageUri = imageUri;
				IsRotated = isRotated;									
			}
			
			private Object ()
			{
				
			}
		}
	}
}
