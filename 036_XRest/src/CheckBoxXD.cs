/*
 * A square check box whose Value shows or hides a tick image scaled to fit inside the border
 * widths. A button press on the outer event box toggles the value. The first expose of the image
 * re-applies the stored value and then unsubscribes itself, and IEditorWidgetXD access goes
 * through EditValue and the explicit interface members.
 */
using System;
using RalnoRa;
using RalnoRa.Utils;
using Gtk;
using XRest;

namespace XRest
{
	public class CheckBoxXD : BinContainer, IEditorWidgetXD
	{
		
		#region Events
		
		/// <summary>
		/// A public delegate field hiding the base member, raised after every assignment to Value.
		/// </summary>
		public new EventHandler ValueChanged;
		
		#endregion

		#region Constructors
	
		public CheckBoxXD() : this(ViewUtils.scale(27))
		{}
		
		public CheckBoxXD(int size)
	   	{
	       	this._size = size;
	       	this.MyBuild();
	   	}
	   	
	   	#endregion
	
		#region Methods

		private void MyBuild()
       	{       		
			// For size 27, border1 is 2 and border2 is 3, so the tick image is 27 - 2 * 3 = 21
			// pixels square.
			int border1 = this._size / 10, border2 = (int)Math.Ceiling(this._size / 10d);
			this._pixbuf = new Gdk.Pixbuf(Constant.PathImageCommonControls + "button_ok.png", this._size - border2 * 2, this._size - border2 * 2, false);
			this._img = new Gtk.Image(this._pixbuf);
			// Subclasses override SetStartValue; each version unsubscribes itself so it runs only
			// on the first expose.
			this._img.ExposeEvent += this.SetStartValue;
		    			
			var eventBox3 = new EventBox()
			{
				Child = this._img,
				BorderWidth = (uint)border2
			};
			eventBox3.ModifyBg(StateType.Selected, new Gdk.Color(255, 255, 255));
			eventBox3.ModifyBg(StateType.Normal, new Gdk.Color(255, 255, 255));
			
			var eventBox2 = new EventBox()
			{
				Child = eventBox3,
				BorderWidth = (uint)border1
			};
			eventBox2.ModifyBg(StateType.Selected, new Gdk.Color(0, 147, 204));
			eventBox2.ModifyBg(StateType.Normal, new Gdk.Color(0, 147, 204));
			
			var eventBox = new EventBox()
			{
				Child = eventBox2
			};
			eventBox.Child = null;
			eventBox.ModifyBg(StateType.Selected, new Gdk.Color(255, 255, 255));
			eventBox.ModifyBg(StateType.Normal, new Gdk.Color(255, 255, 255));
			
			eventBox.ButtonPressEvent += this.SetValue;
			
        	this.SetSizeRequest(_size, _size);
			this.Add(eventBox);
		
		}
			
		protected virtual void SetStartValue(object sender, EventArgs e)
		{
			this._img.ExposeEvent -= this.SetStartValue;
			this.Value = _value;
		}
		
		protected virtual void SetValue(object o, ButtonPressEventArgs args)
		{
			this.Value = !this._value;
		}

		#endregion
		
		#region Properties

		protected int _size;
		
		protected Gtk.Image _img;
	
		protected Gdk.Pixbuf _pixbuf;

		private bool _value;

		public bool Value
		{
			get
			{
				return this._value;
			} 
			set
			{
				// Fires before the value is stored, passing the new value and then the old one;
				// there is no equality check, so every assignment raises both events.
				if (this.EditValueChanged != null) 
					this.EditValueChanged(this, new EditValueChangedEventArgs(value, this._value));
				this._value = value;
				this._img.Visible = this._value;
				if(this.ValueChanged != null)
					this.ValueChanged(this, new EventArgs());
			}
		}
		
		#endregion


		#region IWidgetXD implementation

		public event EventHandler<EditValueChangedEventArgs> EditValueChanged;

		public object EditValue
		{
			get
			{
				return this.Value;
			}
			set
			{
				// Unboxes straight to bool, so null or a value of any other type throws.
				this.Value = (bool)value;
			}
		}
		
		public bool IsEnabled
		{
			get
			{
				return this.Sensitive;
			}
			set
			{
				this.Sensitive = value;
			}
		}
		
        public Gtk.Widget GetWidget()
        {
        	return this;
        }

		public Func<object, bool> Validate { get; set; }

		/// <summary>
		/// The explicit interface members forward to the widget's own Name and size requests.
		/// </summary>
		string IWidgetXD.Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
			}
		}

		int IWidgetXD.WidthRequest
		{
			get
			{
				return base.WidthRequest;
			}
			set
			{
				base.WidthRequest = value;
			}
		}
		
		int IWidgetXD.HeightRequest
		{
			get
			{
				return base.HeightRequest;
			}
			set
			{
				base.HeightRequest = value;
			}
		}
		
		#endregion
	
	}
	
}
