/*
 * Defines two scale functions that share the settings lookup and the service check. One also
 * builds up to nine tax records from the taxes tied to sellable item groups and sends them through
 * the file-exchange manager. The other only makes sure the service is running. Each step's
 * response is merged in, and the first failure returns early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Scales.BizerbaUtils;

namespace RalnoRa.Scales;

public class BizerbaSendTaxesFunction : IListableScaleFunction
{
    public string Id => "BizerbaSendTaxes";
    public string Name => Language.Translate(46853);
    public string Description => Language.Translate(46854);
    public string ExtraData { get; set; }


    #region IScaleFunction.

    public FunctionResponse<ScaleResponse> Execute(Guid scaleGuid)
    {
        var response = new FunctionResponse<ScaleResponse>(true);

        response.Merge(GetBizerbaSettings(scaleGuid, out var scaleSettings));
        if (!response.Success)
            return response;

        response.Merge(VerifyService(scaleSettings.InstallationPath));
        if (!response.Success)
            return response;

        var data = GetListTaxes();

        // The operation file name sets which file in the transfer folder receives the tax lines.
        var manager = new BizerbaManager<BizerbaTax>(scaleSettings.InstallationPath, "MWNU.TXT");
        response.Merge(manager.SendData(data));
        return response;
    }
    #endregion

    private List<BizerbaTax> GetListTaxes()
    {
        var taxes = new List<BizerbaTax>();

        var groupsIds = new HashSet<int>();
        // Only items with a positive PLU count; the hash set keeps each group id once however many
        // items share it.
        foreach (var item in GlobalVars.GlobalListItemBE.Where(item => item.PLU > 0))
        {
            groupsIds.Add(item.GroupId);
        }

        var groups = groupsIds.ToList();

        var itemBl = new TaxProvider();
        var itemsBe = itemBl.GetAvailableForScale(groups);

        // Ids run from 1 in the order the provider returns the taxes.
        var current = 1;
        foreach (var item in itemsBe)
        {
            var tax = new BizerbaTax
            {
                Status = BizerbaStatus.CreateChange,
                Id = current,
                Value = (int)(item.Tax * 100),
                Description = Utils.Utils.RemoveDiacritics(item.Description)
            };

            taxes.Add(tax);
            // Stops after nine taxes, so Ids never exceed 9 and any further taxes are not sent.
            if (taxes.Count == 9)
                break;
            current++;
        }

        return taxes;
    }
}

public class BizerbaStartServiceFunction : IListableScaleFunction
{
    public string Id => "BizerbaStartService";
    public string Name => Language.Translate(46855);
    public string Description => Language.Translate(46856);
    public string ExtraData { get; set; }


    #region IScaleFunction.

    public FunctionResponse<ScaleResponse> Execute(Guid scaleGuid)
    {
        var response = new FunctionResponse<ScaleResponse>(true);

        response.Merge(GetBizerbaSettings(scaleGuid, out var scaleSettings));
        if (!response.Success)
            return response;

        // Success here means the service was found running or was started, as VerifyService
        // reports it.
        response.Merge(VerifyService(scaleSettings.InstallationPath));
        return response;
    }
    #endregion
}
