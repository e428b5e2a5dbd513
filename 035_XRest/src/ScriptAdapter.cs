/*
 * Holds two parallel lists: TimedScriptBE records and one ScriptItemWT row per record, in matching
 * order. ListViewWT packs these rows and indexes both lists together.
 */
using System.Collections.Generic;
using RalnoRa.Entities;

namespace XRest
{
	public class ScriptAdapter {
		
		List<TimedScriptBE> data = new List<TimedScriptBE> (); // Where the data is kept.
		List<ScriptItemWT> itemList = new List<ScriptItemWT> ();
		
		public List<TimedScriptBE> Data {
			get {
				return data;
			}
			set {
				data = value;
			}
		}
		
		public List<ScriptItemWT> List {
			get {
				return itemList;
			}
			set {
				itemList = value;
			}
		}
		
		public ScriptAdapter ()
		{
			
		}

		public ScriptAdapter(List<TimedScriptBE> mData){
			// The caller's list is stored as given rather than copied.
			data = mData;
			foreach (TimedScriptBE t in data) {
				ScriptItemWT tmp = new ScriptItemWT(t);
				itemList.Add(tmp);
			}
		}

	}
}
