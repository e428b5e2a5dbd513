/*
 * Declares an empty business manager for document details on BindableBase, with empty property and
 * method regions and no members yet.
 */
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities.Validation;
using RalnoRa.Utils;
using RalnoRa.Framework;

namespace RalnoRa.Business
{
	public class DocumentDetailManager : BindableBase
	{

		public DocumentDetailManager()
			: base()
        {

        }

        #region <<< Properties >>>

        #endregion
        #region <<< Methods >>>

        #endregion
	}
}
