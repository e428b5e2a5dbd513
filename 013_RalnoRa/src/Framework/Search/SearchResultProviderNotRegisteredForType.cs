/*
 * Exception signalling that no search result provider is registered for a given type name, which
 * it keeps for its message.
 */
using System;

namespace RalnoRa.Framework.Search
{
    [Serializable]
    public class SearchResultProviderNotRegisteredForType : Exception
    {
        private string _typeName;
        public SearchResultProviderNotRegisteredForType(string TypeName)
        {
            _typeName = TypeName;
        }

        /// <summary>
        /// Concatenating a null type name yields empty text after the colon.
        /// </summary>
        public override string Message => "There is no ISearchResultProvider registered for type: " + _typeName;
    }
}
