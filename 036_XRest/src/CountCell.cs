/*
 * Shows one countable item as a horizontal pair. On the left is the item's name, or its picture
 * when the image file exists; on the right is a clickable quantity. Clicking the quantity opens a
 * numeric keyboard dialog, stores the typed number, refreshes the label and raises OnValueChange,
 * and SetQuantity does the same from code. Value multiplies the quantity by the per-unit value
 * given at construction.
 */
using System;
namespace XRest
{
	public class CountCell : BinContainer
	{
		Gtk.HBox _mainWt;
		Gtk.Window _parent;
		Gtk.Label _lbName,_lbQuantity;
		Gtk.Image _imgIcon;
		Gtk.EventBox _lbEvents;
        String _image, _name;

        decimal  _value,_quantity;
        int _id;

		public event ChangeValueHandler OnValueChange;
		public delegate void ChangeValueHandler();

		#region Properties
		public decimal Value{
			// For example, a unit value of 2.50 and a quantity of 4 give 10.00.
			get{ return (_quantity*_value); }
		}

		public decimal Quantity{
			get{ return _quantity; }
			// Unlike SetQuantity, this setter neither refreshes the quantity label nor raises
			// OnValueChange.
			set{ _quantity=value; }
		}

		public string CellName{
			get{ return _lbName.Text; }
			set{ _lbName.Text=value;
				_lbName.ShowAll();
			}
		}

		public int Id{
			get{ return _id;}
			set{ _id=value; }
		}
        #endregion
        #region Constructor
        public CountCell(Gtk.Window parent)
		{
			_parent = parent;
			_image = "";
			_name = "cell";
			// A unit value of 1 makes Value equal to the quantity.
			_value = 1;
			_quantity = 0;
			Build ();
		}

		public CountCell(Gtk.Window parent,String image,String name, decimal realValue, decimal initialQuantity,int id = 0)
		{
			_parent = parent;
            _image = image;
            _name = name;
            _quantity = initialQuantity;
            _value = realValue;
			_id = id;
			Build ();
		}
		#endregion

		#region Functions

		public void SetQuantity(decimal quantity){
			_quantity = quantity;
			_lbQuantity.Text = _quantity.ToString ();
			if (OnValueChange != null) {
				OnValueChange ();
			}
		}

		void Build(){
            //Criar componentes
			_mainWt = new Gtk.HBox(true,0);
			_lbName = new Gtk.Label (_name);
			_lbName.ModifyFg (Gtk.StateType.Normal, new Gdk.Color (0, 0, 0));
            _imgIcon = new Gtk.Image();
			_lbQuantity = new Gtk.Label (_quantity.ToString());
			_lbQuantity.ModifyFg (Gtk.StateType.Normal, new Gdk.Color (255, 255, 255));
			_lbEvents = new Gtk.EventBox ();
			// Labels receive no button events themselves, so the quantity label sits inside an
			// event box that carries the click handler.
			_lbEvents.ButtonPressEvent += OnLabelClickedEvent;
			_lbEvents.ModifyBg (Gtk.StateType.Normal,new Gdk.Color (27, 179, 224));
			_lbEvents.Add (_lbQuantity);

			Gtk.EventBox leftBox = new Gtk.EventBox ();
			leftBox.ModifyBg (Gtk.StateType.Normal,new Gdk.Color (27, 179, 224));

			Gtk.EventBox sideBox2 = new Gtk.EventBox ();
			sideBox2.BorderWidth = 2;
			sideBox2.ModifyBg (Gtk.StateType.Normal, new Gdk.Color (255,255, 255));
			leftBox.Add (sideBox2);
		

			_mainWt.PackStart(leftBox,true,true,0);

			//VEficar se existe a imagem no local cuja path foi passada no constructor
			if (!System.IO.File.Exists (_image)) {
				//caso nao exista escrever apenas o nome
				sideBox2.Add (_lbName);
			}else{
				//caso exista usar a foto
				sideBox2.Add (_imgIcon);
			}

			_mainWt.PackStart(_lbEvents,true,true,0);
			this.Add (_mainWt);
			this.ShowAll ();
			// The picture is loaded only once the widget is realized, when its allocated size is
			// known, so the image widget stays empty until then.
			this.Realized += OnRealizedEvent;
		}
		#endregion

		#region Eventos
		protected void OnRealizedEvent(object sender,EventArgs e){
			if (_imgIcon != null && System.IO.File.Exists(_image)) {
                // Scaled to half the cell's width and its full height, keeping the aspect ratio.
                _imgIcon.Pixbuf = new Gdk.Pixbuf (_image, this.Allocation.Width/2, this.Allocation.Height, true);
			}
		}


		protected void OnLabelClickedEvent(object o, Gtk.ButtonPressEventArgs args){
			XDctrNumericKeyboardWT kb = new XDctrNumericKeyboardWT(_parent,_name,false,"");
			// Whatever the dialog returns replaces the quantity outright and is not added to the
			// old amount.
			_quantity = RalnoRa.Utils.StringUtils.StringToDecimal (kb.Run ());
			
			_lbQuantity.Text = _quantity.ToString ();
			if (OnValueChange != null) {
				OnValueChange ();
			}
		}
		#endregion
	}
}
