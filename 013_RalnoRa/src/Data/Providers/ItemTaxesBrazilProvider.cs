using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Reads and writes the Brazilian tax settings of the items (table itemstaxesbrasil, one row
    /// per item key). The table holds the PIS and COFINS codes but not their input rates, nor a
    /// shipping mode: PisInTax, CofinsInTax and ShippingMod of the entity are neither written nor
    /// read here.
    /// </summary>
    public class ItemTaxesBrazilProvider
    {
        private const string Columns = "ItemKeyId, Cfop, NcmCode, NcmRegion, CestCode, IcmsCode, IcmsTax, IpiCode, PisInCode, PisOutCode, PisOutTax, CofinsInCode, CofinsOutCode, CofinsOutTax, FcpTax, FcpSTTax, RedBCTax, MVASTTax, RedBCSTTax, ICMSSTTax, DifTax, CredSNTax, STTax, BenefCode, ISSCode, ISSTax, HoldISS, IbsCbsCstCode, IbsCbsClassificationCode, IbsStateRate, IbsMunicipalityRate, CbsFederalRate, IsFederalRate";

        private readonly DbUniversal _currentDb;

        public ItemTaxesBrazilProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public ItemTaxesBrazilProvider(DbUniversal db)
        {
            _currentDb = db;
        }

        /// <summary>
        /// The item's settings, or null when the item has no row.
        /// </summary>
        public ItemTaxesBrazil Get(string itemKeyId)
        {
            var pars = new IDbDataParameter[] { _currentDb.CreateParameter("@p_ItemKeyId", itemKeyId) };
            try
            {
                DataRow dr = _currentDb.GetDataRow("SELECT " + Columns + " FROM itemstaxesbrasil WHERE ItemKeyId = @p_ItemKeyId", pars);
                return dr == null ? null : GetFromDataRow(dr);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public List<ItemTaxesBrazil> GetAll()
        {
            var list = new List<ItemTaxesBrazil>();
            DataTable table = _currentDb.GetDataTable("SELECT " + Columns + " FROM itemstaxesbrasil");
            if (table == null)
            {
                return list;
            }
            foreach (DataRow row in table.Rows)
            {
                list.Add(GetFromDataRow(row));
            }
            return list;
        }

        /// <summary>
        /// Updates the item's row, or inserts it when the item has none yet.
        /// </summary>
        public void InsertOrUpdateTaxesBrazil(ItemTaxesBrazil taxes)
        {
            var pars = new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_ItemKeyId", taxes.ItemKeyId),
                _currentDb.CreateParameter("@p_Cfop", taxes.Cfop),
                _currentDb.CreateParameter("@p_NcmCode", taxes.NcmCode),
                _currentDb.CreateParameter("@p_NcmRegion", taxes.NcmRegion),
                _currentDb.CreateParameter("@p_CestCode", taxes.CestCode),
                _currentDb.CreateParameter("@p_IcmsCode", taxes.IcmsCode),
                _currentDb.CreateParameter("@p_IcmsTax", taxes.IcmsTax),
                _currentDb.CreateParameter("@p_IpiCode", taxes.IpiCode),
                _currentDb.CreateParameter("@p_PisInCode", taxes.PisInCode),
                _currentDb.CreateParameter("@p_PisOutCode", taxes.PisOutCode),
                _currentDb.CreateParameter("@p_PisOutTax", taxes.PisOutTax),
                _currentDb.CreateParameter("@p_CofinsInCode", taxes.CofinsInCode),
                _currentDb.CreateParameter("@p_CofinsOutCode", taxes.CofinsOutCode),
                _currentDb.CreateParameter("@p_CofinsOutTax", taxes.CofinsOutTax),
                _currentDb.CreateParameter("@p_FcpTax", taxes.FcpTax),
                _currentDb.CreateParameter("@p_FcpSTTax", taxes.FcpSTTax),
                _currentDb.CreateParameter("@p_RedBCTax", taxes.RedBCTax),
                _currentDb.CreateParameter("@p_MVASTTax", taxes.MVASTTax),
                _currentDb.CreateParameter("@p_RedBCSTTax", taxes.RedBCSTTax),
                _currentDb.CreateParameter("@p_ICMSSTTax", taxes.ICMSSTTax),
                _currentDb.CreateParameter("@p_DifTax", taxes.DifTax),
                _currentDb.CreateParameter("@p_CredSNTax", taxes.CredSNTax),
                _currentDb.CreateParameter("@p_STTax", taxes.STTax),
                _currentDb.CreateParameter("@p_BenefCode", taxes.BenefCode),
                _currentDb.CreateParameter("@p_ISSCode", taxes.ISSCode),
                _currentDb.CreateParameter("@p_ISSTax", taxes.ISSTax),
                _currentDb.CreateParameter("@p_HoldISS", taxes.HoldISS),
                _currentDb.CreateParameter("@p_IbsCbsCstCode", taxes.IbsCbsCstCode),
                _currentDb.CreateParameter("@p_IbsCbsClassificationCode", taxes.IbsCbsClassificationCode),
                _currentDb.CreateParameter("@p_IbsStateRate", taxes.IbsStateRate),
                _currentDb.CreateParameter("@p_IbsMunicipalityRate", taxes.IbsMunicipalityRate),
                _currentDb.CreateParameter("@p_CbsFederalRate", taxes.CbsFederalRate),
                _currentDb.CreateParameter("@p_IsFederalRate", taxes.IsFederalRate)
            };
            DataRow existing = _currentDb.GetDataRow("SELECT ItemKeyId FROM itemstaxesbrasil WHERE ItemKeyId = @p_ItemKeyId", pars);
            if (existing != null)
            {
                _currentDb.ExecuteCommand("UPDATE itemstaxesbrasil SET Cfop = @p_Cfop, NcmCode = @p_NcmCode, NcmRegion = @p_NcmRegion, CestCode = @p_CestCode, IcmsCode = @p_IcmsCode, IcmsTax = @p_IcmsTax, IpiCode = @p_IpiCode, PisInCode = @p_PisInCode, PisOutCode = @p_PisOutCode, PisOutTax = @p_PisOutTax, CofinsInCode = @p_CofinsInCode, CofinsOutCode = @p_CofinsOutCode, CofinsOutTax = @p_CofinsOutTax, FcpTax = @p_FcpTax, FcpSTTax = @p_FcpSTTax, RedBCTax = @p_RedBCTax, MVASTTax = @p_MVASTTax, RedBCSTTax = @p_RedBCSTTax, ICMSSTTax = @p_ICMSSTTax, DifTax = @p_DifTax, CredSNTax = @p_CredSNTax, STTax = @p_STTax, BenefCode = @p_BenefCode, ISSCode = @p_ISSCode, ISSTax = @p_ISSTax, HoldISS = @p_HoldISS, IbsCbsCstCode = @p_IbsCbsCstCode, IbsCbsClassificationCode = @p_IbsCbsClassificationCode, IbsStateRate = @p_IbsStateRate, IbsMunicipalityRate = @p_IbsMunicipalityRate, CbsFederalRate = @p_CbsFederalRate, IsFederalRate = @p_IsFederalRate WHERE ItemKeyId = @p_ItemKeyId", pars);
            }
            else
            {
                _currentDb.ExecuteCommand("INSERT INTO itemstaxesbrasil (ItemKeyId, Cfop, NcmCode, NcmRegion, CestCode, IcmsCode, IcmsTax, IpiCode, PisInCode, PisOutCode, PisOutTax, CofinsInCode, CofinsOutCode, CofinsOutTax, FcpTax, FcpSTTax, RedBCTax, MVASTTax, RedBCSTTax, ICMSSTTax, DifTax, CredSNTax, STTax, BenefCode, ISSCode, ISSTax, HoldISS, IbsCbsCstCode, IbsCbsClassificationCode, IbsStateRate, IbsMunicipalityRate, CbsFederalRate, IsFederalRate) VALUES (@p_ItemKeyId, @p_Cfop, @p_NcmCode, @p_NcmRegion, @p_CestCode, @p_IcmsCode, @p_IcmsTax, @p_IpiCode, @p_PisInCode, @p_PisOutCode, @p_PisOutTax, @p_CofinsInCode, @p_CofinsOutCode, @p_CofinsOutTax, @p_FcpTax, @p_FcpSTTax, @p_RedBCTax, @p_MVASTTax, @p_RedBCSTTax, @p_ICMSSTTax, @p_DifTax, @p_CredSNTax, @p_STTax, @p_BenefCode, @p_ISSCode, @p_ISSTax, @p_HoldISS, @p_IbsCbsCstCode, @p_IbsCbsClassificationCode, @p_IbsStateRate, @p_IbsMunicipalityRate, @p_CbsFederalRate, @p_IsFederalRate)", pars);
            }
        }

        private static ItemTaxesBrazil GetFromDataRow(DataRow dr)
        {
            var taxes = new ItemTaxesBrazil();
            if (dr.Table.Columns.Contains("ItemKeyId") && !dr.IsNull("ItemKeyId")) taxes.ItemKeyId = dr["ItemKeyId"].ToString();
            if (dr.Table.Columns.Contains("Cfop") && !dr.IsNull("Cfop")) taxes.Cfop = Convert.ToInt32(dr["Cfop"]);
            if (dr.Table.Columns.Contains("NcmCode") && !dr.IsNull("NcmCode")) taxes.NcmCode = Convert.ToInt32(dr["NcmCode"]);
            if (dr.Table.Columns.Contains("NcmRegion") && !dr.IsNull("NcmRegion")) taxes.NcmRegion = Convert.ToInt32(dr["NcmRegion"]);
            if (dr.Table.Columns.Contains("CestCode") && !dr.IsNull("CestCode")) taxes.CestCode = Convert.ToInt32(dr["CestCode"]);
            if (dr.Table.Columns.Contains("IcmsCode") && !dr.IsNull("IcmsCode")) taxes.IcmsCode = Convert.ToInt32(dr["IcmsCode"]);
            if (dr.Table.Columns.Contains("IcmsTax") && !dr.IsNull("IcmsTax")) taxes.IcmsTax = Convert.ToDecimal(dr["IcmsTax"]);
            if (dr.Table.Columns.Contains("IpiCode") && !dr.IsNull("IpiCode")) taxes.IpiCode = Convert.ToInt32(dr["IpiCode"]);
            if (dr.Table.Columns.Contains("PisInCode") && !dr.IsNull("PisInCode")) taxes.PisInCode = Convert.ToInt32(dr["PisInCode"]);
            if (dr.Table.Columns.Contains("PisInTax") && !dr.IsNull("PisInTax")) taxes.PisInTax = Convert.ToDecimal(dr["PisInTax"]);
            if (dr.Table.Columns.Contains("PisOutCode") && !dr.IsNull("PisOutCode")) taxes.PisOutCode = Convert.ToInt32(dr["PisOutCode"]);
            if (dr.Table.Columns.Contains("PisOutTax") && !dr.IsNull("PisOutTax")) taxes.PisOutTax = Convert.ToDecimal(dr["PisOutTax"]);
            if (dr.Table.Columns.Contains("CofinsInCode") && !dr.IsNull("CofinsInCode")) taxes.CofinsInCode = Convert.ToInt32(dr["CofinsInCode"]);
            if (dr.Table.Columns.Contains("CofinsInTax") && !dr.IsNull("CofinsInTax")) taxes.CofinsInTax = Convert.ToDecimal(dr["CofinsInTax"]);
            if (dr.Table.Columns.Contains("CofinsOutCode") && !dr.IsNull("CofinsOutCode")) taxes.CofinsOutCode = Convert.ToInt32(dr["CofinsOutCode"]);
            if (dr.Table.Columns.Contains("CofinsOutTax") && !dr.IsNull("CofinsOutTax")) taxes.CofinsOutTax = Convert.ToDecimal(dr["CofinsOutTax"]);
            if (dr.Table.Columns.Contains("FcpTax") && !dr.IsNull("FcpTax")) taxes.FcpTax = Convert.ToDecimal(dr["FcpTax"]);
            if (dr.Table.Columns.Contains("FcpSTTax") && !dr.IsNull("FcpSTTax")) taxes.FcpSTTax = Convert.ToDecimal(dr["FcpSTTax"]);
            if (dr.Table.Columns.Contains("RedBCTax") && !dr.IsNull("RedBCTax")) taxes.RedBCTax = Convert.ToDecimal(dr["RedBCTax"]);
            if (dr.Table.Columns.Contains("MVASTTax") && !dr.IsNull("MVASTTax")) taxes.MVASTTax = Convert.ToDecimal(dr["MVASTTax"]);
            if (dr.Table.Columns.Contains("RedBCSTTax") && !dr.IsNull("RedBCSTTax")) taxes.RedBCSTTax = Convert.ToDecimal(dr["RedBCSTTax"]);
            if (dr.Table.Columns.Contains("ICMSSTTax") && !dr.IsNull("ICMSSTTax")) taxes.ICMSSTTax = Convert.ToDecimal(dr["ICMSSTTax"]);
            if (dr.Table.Columns.Contains("DifTax") && !dr.IsNull("DifTax")) taxes.DifTax = Convert.ToDecimal(dr["DifTax"]);
            if (dr.Table.Columns.Contains("CredSNTax") && !dr.IsNull("CredSNTax")) taxes.CredSNTax = Convert.ToDecimal(dr["CredSNTax"]);
            if (dr.Table.Columns.Contains("STTax") && !dr.IsNull("STTax")) taxes.STTax = Convert.ToDecimal(dr["STTax"]);
            if (dr.Table.Columns.Contains("BenefCode") && !dr.IsNull("BenefCode")) taxes.BenefCode = dr["BenefCode"].ToString();
            if (dr.Table.Columns.Contains("ShippingMod") && !dr.IsNull("ShippingMod")) taxes.ShippingMod = Convert.ToInt32(dr["ShippingMod"]);
            if (dr.Table.Columns.Contains("ISSCode") && !dr.IsNull("ISSCode")) taxes.ISSCode = Convert.ToInt32(dr["ISSCode"]);
            if (dr.Table.Columns.Contains("ISSTax") && !dr.IsNull("ISSTax")) taxes.ISSTax = Convert.ToDecimal(dr["ISSTax"]);
            if (dr.Table.Columns.Contains("HoldISS") && !dr.IsNull("HoldISS")) taxes.HoldISS = Convert.ToBoolean(dr["HoldISS"]);
            if (dr.Table.Columns.Contains("IbsCbsCstCode") && !dr.IsNull("IbsCbsCstCode")) taxes.IbsCbsCstCode = Convert.ToInt32(dr["IbsCbsCstCode"]);
            if (dr.Table.Columns.Contains("IbsCbsClassificationCode") && !dr.IsNull("IbsCbsClassificationCode")) taxes.IbsCbsClassificationCode = Convert.ToInt32(dr["IbsCbsClassificationCode"]);
            if (dr.Table.Columns.Contains("IbsStateRate") && !dr.IsNull("IbsStateRate")) taxes.IbsStateRate = Convert.ToDecimal(dr["IbsStateRate"]);
            if (dr.Table.Columns.Contains("IbsMunicipalityRate") && !dr.IsNull("IbsMunicipalityRate")) taxes.IbsMunicipalityRate = Convert.ToDecimal(dr["IbsMunicipalityRate"]);
            if (dr.Table.Columns.Contains("CbsFederalRate") && !dr.IsNull("CbsFederalRate")) taxes.CbsFederalRate = Convert.ToDecimal(dr["CbsFederalRate"]);
            if (dr.Table.Columns.Contains("IsFederalRate") && !dr.IsNull("IsFederalRate")) taxes.IsFederalRate = Convert.ToDecimal(dr["IsFederalRate"]);
            return taxes;
        }
    }
}
