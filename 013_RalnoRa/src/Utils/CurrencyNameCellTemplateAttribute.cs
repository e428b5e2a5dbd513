/*
 * Two attributes share the global currency list. One uses the "cell_currencyName" template and the
 * other uses "cell_currencyKey". Each builds its own parameters object in a field initializer and
 * returns it from Parameters.
 */
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class CurrencyNameCellTemplateAttribute: ListCellTemplateAttribute
    {

        public override object Parameters
        {
            get => _listCellTemplateAttributeParameters;
        }

        private ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<DocumentCurrencyBE>(GlobalVars.GlobalCurrencyList, "cell_currencyName");

    }

    public class CurrencyKeyCellTemplateAttribute : ListCellTemplateAttribute
    {

        public override object Parameters
        {
            get => _listCellTemplateAttributeParameters;
        }

        /// <summary>
        /// Passes "KeyId" as a third constructor argument, which the name attribute above does not
        /// pass.
        /// </summary>
        private ListCellTemplateAttributeParameters _listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<DocumentCurrencyBE>(GlobalVars.GlobalCurrencyList, "cell_currencyKey", "KeyId");

    }
}
