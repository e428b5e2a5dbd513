using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.License
{
    /// <summary>
    /// Which program in which line a product is. The licence file names only the product;
    /// SolroMex works with program and line and turns them back into the product. Products not in
    /// the table have no program (Null) and the default line.
    /// </summary>
    public static class Converter
    {
        private static readonly List<KeyValuePair<XDProducts, KeyValuePair<XDProg, XDProgLine>>> Products =
            new List<KeyValuePair<XDProducts, KeyValuePair<XDProg, XDProgLine>>>
            {
                Row(XDProducts.GCDesktop, XDProg.SGRE, XDProgLine.Empresarial),
                Row(XDProducts.XDRESTS, XDProg.Rest, XDProgLine.Small),
                Row(XDProducts.XDSPA, XDProg.XDSPA, XDProgLine.Empresarial),
            };

        private static KeyValuePair<XDProducts, KeyValuePair<XDProg, XDProgLine>> Row(XDProducts product, XDProg program, XDProgLine line)
        {
            return new KeyValuePair<XDProducts, KeyValuePair<XDProg, XDProgLine>>(product, new KeyValuePair<XDProg, XDProgLine>(program, line));
        }

        public static XDProducts ProductConverter(XDProg program, XDProgLine programLine)
        {
            return Products.FirstOrDefault(x => x.Value.Key == program && x.Value.Value == programLine).Key;
        }

        /// <summary>
        /// The product's name as the screens show it: the brand's product prefix ("XD" without a brand) and the
        /// program, with its line when withLine (e.g. "XD Rest Small"). The names are the same in every language.
        /// </summary>
        public static string ProductToName(XDProducts product, string language, bool withLine = true)
        {
            string prefix = RalnoRa.Utils.Branding.CurrentBrand?.ProductPrefix ?? "XD";
            XDProg program = ProgramOf(product);
            string name = prefix + " " + (program == XDProg.Null ? product.ToString() : program.ToString());
            return withLine ? name + " " + ProgramLineOf(product) : name;
        }

        internal static XDProg ProgramOf(XDProducts product)
        {
            return Products.FirstOrDefault(x => x.Key == product).Value.Key;
        }

        internal static XDProgLine ProgramLineOf(XDProducts product)
        {
            var row = Products.FirstOrDefault(x => x.Key == product);
            return row.Key == product && product != XDProducts.Null ? row.Value.Value : XDProgLine.Empresarial;
        }
    }
}
