/*
 * Declares an empty stock data class whose only member is a parameterless constructor holding no
 * state.
 */
using Newtonsoft.Json;
using System.Net.Http;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using RalnoRa.Data.Providers;
using System.Data.Common;

namespace RalnoRa.Data {
    public class StockProvider {
        public StockProvider() {
        }
    }
}
