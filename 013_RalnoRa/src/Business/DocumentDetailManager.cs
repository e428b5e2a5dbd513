/*
 * Declares a bindable class with no members, so it offers only what BindableBase provides.
 */
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Interfaces;

namespace RalnoRa.Business
{
	public class DocumentDetailManager : BindableBase
	{
		#region Methods



		#endregion
	}
}
