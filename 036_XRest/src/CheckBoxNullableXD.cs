/*
 * Extends the check box to three states, true, false and null, with a separate image for null.
 * Values assigned before the first expose are kept as a start value and applied once the image is
 * drawn, and only after that do assignments raise events.
 */
using System;
using Gtk;
using RalnoRa.Utils;

namespace XRest
{
	
	public class CheckBoxNullableXD : CheckBoxXD
	{

		#region Construtors
		
		public CheckBoxNullableXD() : this(ViewUtils.scale(27))
		{}
		
		public CheckBoxNullableXD(int size) : base(size)
		{
			// border2 is size/10 rounded up, e.g. 27 gives 3, so the null image is 27 - 6 = 21
			// pixels square.
			int border1 = this._size / 10, border2 = (int)Math.Ceiling(this._size / 10d);
			
				this._pixbufNull = new Gdk.Pixbuf(Constant.PathStyle + "toolbutton-normal.png", this._size - border2 * 2, this._size - border2 * 2, false);
		}
		
		#endregion
		
		#region Methods
		
		protected override void SetStartValue(object sender, EventArgs e)
		{
			this._img.ExposeEvent -= this.SetStartValue;
			this._initialized = true;
			// Forces _value to differ from the start value so the Value setter's change check
			// passes and the image is updated; a null start needs no flip.
			if (this._value == this._startValue)
				this._value = !this._value;
			this.Value = this._startValue;
		}
		
		protected override void SetValue(object o, ButtonPressEventArgs args)
		{
			// A click turns null into true, true into false and false into true; null is reached
			// only by assignment in code.
			this.Value = this._value.HasValue ? !this._value.Value : true;
		}

		#endregion
		
		#region Properties

		public event EventHandler<EditValueChangedEventArgs> EditValueChanged;
		
		#region Value

		private bool? _startValue = false;
		
		private bool? _value = false;
		
		public new bool? Value
		{
			get
			{
				return this._value;
			} 
			set
			{
				if(this._initialized)
				{
					// EditValueChanged passes the new value and then the old one, and fires on
					// every assignment, even when the value is unchanged.
					if (this.EditValueChanged != null) 
						this.EditValueChanged(this, new EditValueChangedEventArgs(value, this._value));
					if (this._value != value)
					{
						this._value = value;
						if (this._value == null)
						{
							this._img.Pixbuf = this._pixbufNull;
							this._img.Visible = true;
						}
						else if (this._value.Value)
						{
							this._img.Pixbuf = this._pixbuf;
							this._img.Visible = true;
						}
						else
						{
							this._img.Visible = false;
						}
					}
					if(this.ValueChanged != null)
						this.ValueChanged(this, new EventArgs());
				}
				else
				{
					// Before the first expose only the start value is stored and no event is
					// raised.
					this._startValue = value;
				}
			}
		}
		
		#endregion
		
		#region Initialized

		private bool _initialized;
		
		public bool Initialized
		{
			get
			{
				return this._initialized;
			}
		}
		
		#endregion
		
		private Gdk.Pixbuf _pixbufNull;

		#endregion
	}
	
}
