/*
 * Column attribute for the cell_PitOrRmaLink template whose Parameters is an entity Type chosen by
 * the flag: true gives Intervention and false gives RMA.
 */
using System;

namespace RalnoRa.Utils
{
    public class PITorRMALinkCellTemplateAttribute : CellTemplateAttribute
    {
		#region Constructors

		public PITorRMALinkCellTemplateAttribute(bool isPIT)
		{
			// The condition is negated: !isPIT selects RMA.
			_parameters = !isPIT ? typeof(RalnoRa.Entities.RMA) : typeof(RalnoRa.Entities.Intervention);
		}

		#endregion

		#region Properties

		private const string _dataTemplate = "cell_PitOrRmaLink";
		private Type _parameters;

		#endregion

		#region Getters / Setters

		public override string DataTemplate
		{
			get
			{
				return _dataTemplate;
			}
		}

		public override object Parameters
		{
			get
			{
				return _parameters;
			}
		}

		#endregion
	}
}
