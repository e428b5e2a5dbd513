/*
 * A clickable row widget for a scheduled script, showing its file name on the left and a
 * translated, multi-line schedule description on the right. The constructor chooses the schedule
 * text from the record's run type: specific-days and daily runs show the run time, and time-span
 * runs show the interval with its unit. The white background it sets is the unselected state that
 * ListViewWT swaps for light blue on selection.
 */
using System;
using Gtk;
using System.IO;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;

namespace XRest
{
	[System.ComponentModel.ToolboxItem(true)]
	public class ScriptItemWT : EventBox
	{
		
		HBox mainHBox;
		Label scriptName;	
		Label frequency;
		TimedScriptBE item;

		public Label ScriptName {
			get {
				return scriptName;
			}
			set {
				scriptName = value;
			}			
		}
		
		public Label Frequency {
			get {
				return frequency;
			}
			set {
				frequency = value;
			}
		}
		
		public TimedScriptBE Item {
			get {
				return item;
			}
			set {
				item = value;
			}
		}
		
		
		/// <summary>
		/// Builds no child widgets, so the labels stay null and Item is unset until assigned.
		/// </summary>
		public ScriptItemWT ()
		{
			
		}
		
		
		public ScriptItemWT (TimedScriptBE mItem)
		{

			item = mItem;
			WidthRequest=ViewUtils.scale(250);
			HeightRequest=ViewUtils.scaleHeight(60);
			mainHBox=new HBox();
			scriptName=new Label();
			frequency=new Label();
			// Keeps only the text after the last directory separator, so "/opt/s/run.sh" becomes
			// "run.sh". With no separator, LastIndexOf gives -1, the substring starts at 0, and
			// the whole path is shown.
			scriptName.Text=item.Path.Substring(item.Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar)+1);
			scriptName.WidthRequest=ViewUtils.scale(125);
			scriptName.HeightRequest=ViewUtils.scaleHeight(60);
			scriptName.Xalign=0;
			frequency.WidthRequest=ViewUtils.scale(125);
			frequency.HeightRequest=ViewUtils.scaleHeight(60);
			frequency.Xalign=0;

			if (item.Type == TimedScriptBE.RunType.SpecificDays) 
			{
				// Minutes below 10 get a leading zero, so 9:05 reads "9:05" rather than "9:5".
				// Hours are not padded, so 7:30 stays "7:30".
				if(item.RunAtTime.Minute < 10)
					frequency.Text = Language.Translate(10368) + "\n" + Language.Translate(15054) + "\n" + Language.Translate(15055) + " " + item.RunAtTime.Hour + ":0" + item.RunAtTime.Minute;
				else
					frequency.Text = Language.Translate(10368) + "\n" + Language.Translate(15054) + "\n" + Language.Translate(15055) + " " + item.RunAtTime.Hour + ":" + item.RunAtTime.Minute;
			}

			if (item.Type == TimedScriptBE.RunType.Daily)
			{
				if(item.RunAtTime.Minute < 10)
					frequency.Text = Language.Translate(15056) + "\n" + Language.Translate(15055) + " " + item.RunAtTime.Hour + ":0" + item.RunAtTime.Minute;
				else
					frequency.Text = Language.Translate(15056) + "\n" + Language.Translate(15055) + " " + item.RunAtTime.Hour + ":" + item.RunAtTime.Minute;
			}

			// The unit label follows FrequencyUnits, for example Frequency 15 with Minutes gives
			// the count "15" followed by the minutes label. Any unit not matched here leaves the
			// frequency label empty.
			if (item.Type == TimedScriptBE.RunType.TimeSpan)
			{
				switch (item.FrequencyUnits)
				{
				case TimedScriptBE.FrequencyType.Hours:
					frequency.Text = Language.Translate(15057) + "\n" + item.Frequency.ToString() + " " + Language.Translate(15051);
					break;
					
				case TimedScriptBE.FrequencyType.Minutes:
					frequency.Text = Language.Translate(15057) + "\n" + item.Frequency.ToString() + " " + Language.Translate(15052);
					break;
					
				case TimedScriptBE.FrequencyType.Seconds:
					frequency.Text = Language.Translate(15057) + "\n" + item.Frequency.ToString() + " " + Language.Translate(15053);
					break;
				}
			}	
			
			mainHBox.PackStart(scriptName, false, false, 5);
			mainHBox.PackStart(frequency, false, false, 2);
			
			this.Add(mainHBox);

			// White is the unselected colour that ListViewWT's click handler restores on the
			// previously selected row.
			this.ModifyBg(StateType.Normal, new Gdk.Color(255, 255, 255));
            this.ShowAll();

		}
	}
}
