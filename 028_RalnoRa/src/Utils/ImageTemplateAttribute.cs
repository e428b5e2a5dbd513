/*
 * Column attribute for the cell_image template, built one of two ways. The bool constructor sets
 * IsCellTemplate and leaves Parameters null. The Type constructor stores that Type as Parameters
 * and leaves IsCellTemplate false.
 */
using System;

namespace RalnoRa.Utils
{
    public class ImageTemplateAttribute : CellTemplateAttribute
    {
		#region Constructors

		public ImageTemplateAttribute(bool isCellTemplate)
		{
			_isCellTemplate = isCellTemplate;
		}

		public ImageTemplateAttribute(Type type)
		{
			_parameters = type;
		}

		#endregion

		#region Properties

		private const string _dataTemplate = "cell_image";
		private bool _isCellTemplate = false;
		private object _parameters = null;

		#endregion

		#region Getters / Setters

		public override bool IsCellTemplate
		{
			get
			{
				return _isCellTemplate;
			}
		}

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
