/*
 * CsvHelper map that binds each of the 18 columns of an IBS/CBS tax classification file, in order
 * 0 to 17, to a property. The columns are the CST and classification codes, name and rate type,
 * the two reduction percentages, then required-group flags and document-type permission flags.
 * Because mapping is by position, the file's column order must match exactly.
 */
using CsvHelper.Configuration;
using System;
using System.Linq;

namespace RalnoRa.Entities.Brazil.FiscalTables.CsvMaps
{
    public class IbsCbsTaxClassificationCsvMap : ClassMap<IbsCbsTaxClassification>
    {
        public IbsCbsTaxClassificationCsvMap()
        {
            Map(m => m.CstCode).Index(0);
            Map(m => m.ClassificationCode).Index(1);
            Map(m => m.ClassificationName).Index(2);
            Map(m => m.RateType).Index(3);
            // Percentages and flags are converted by CsvHelper's default type converters for the
            // property types. A value that fails conversion raises a reading exception.
            Map(m => m.IbsReductionPercentage).Index(4);
            Map(m => m.CbsReductionPercentage).Index(5);
            Map(m => m.IsRegularTaxationGroupRequired).Index(6);
            Map(m => m.IsPresumedCreditAllowed).Index(7);
            Map(m => m.IsStandardMonophasicRequired).Index(8);
            Map(m => m.IsMonophasicRetentionRequired).Index(9);
            Map(m => m.IsMonophasicRetainedRequired).Index(10);
            Map(m => m.IsMonophasicDeferredRequired).Index(11);
            Map(m => m.IsCreditReversalGroupRequired).Index(12);
            Map(m => m.IsAllowedForNFe).Index(13);
            Map(m => m.IsAllowedForNFCe).Index(14);
            Map(m => m.IsAllowedForCTe).Index(15);
            Map(m => m.IsAllowedForNFSe).Index(16);
            Map(m => m.IsAllowedForNFSeVia).Index(17);
        }
    }
}
