/*
 * Joins a date calendar and an hour picker side by side and keeps the full date and time in
 * _value. A change from the calendar keeps the current time of day, and a change from the hour
 * picker keeps the current date. Either merge is pushed back into both children before
 * ValueChanged is raised with null arguments.
 */
using System;
using Gtk;

namespace XRest
{
	
	[System.ComponentModel.ToolboxItem(true)]
	public class XDctrDateAndTimePickerWT : Gtk.HBox
	{
		public XDctrDateAndTimePickerWT():base(false,1)
		{
			base.PackStart(_dateControl, true, true, 0);
        	base.PackStart(_timeControl, true, true, 0);
			
			_dateControl.ValueChanged += ValueChangedRequest;
			_timeControl.ValueChanged += ValueChangedRequest;
	
		}

		public event Gtk.ValueChangedHandler ValueChanged;

        /// <summary>
        /// Setting Value directly updates both children but raises no event.
        /// </summary>
        public DateTime Value{
        	 get{return this._value;}
             set{
             	this._value = value;
	 			_dateControl.Value = this._value;
	 			_timeControl.Value =this._value;
        	 }
        }
        
		/// <summary>
		/// Starts as default(DateTime), so a first date change from the calendar takes the time
		/// 00:00:00.
		/// </summary>
		DateTime _value;
		XDctrDateCalendarWT _dateControl = new XDctrDateCalendarWT();
		HourPickerXD _timeControl = new HourPickerXD();       
        
        void ValueChangedRequest(Widget sender, DateTime date)
        {        	
        	if(sender != null)
        		if(sender == _dateControl)
        		{
        			this.Value = new DateTime(date.Year,date.Month, date.Day, this._value.Hour, this._value.Minute, this._value.Second);
        			if(ValueChanged != null)
        				ValueChanged(this,null);
        		}
        		else if(sender == _timeControl)
        		{
        			this.Value = new DateTime(this._value.Year, this._value.Month, this._value.Day,date.Hour, date.Minute, date.Second);
        			if(ValueChanged != null)
        				ValueChanged(this, null);
        		}
        }
 }
}
