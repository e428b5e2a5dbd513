using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public partial class DemoDataBO
    {
        /// <summary>
        /// The business models the first run offers without a demo package: every model, in the order of
        /// BusinessModel (the list's index is the model).
        /// </summary>
        public List<string> GetAvaiableBusinessModels()
        {
            return Enum.GetValues(typeof(BusinessModel)).Cast<BusinessModel>()
                .Where(model => model >= 0).OrderBy(model => (int)model)
                .Select(model => model.ToString()).ToList();
        }

        /// <summary>
        /// The demos the first run offers for a business model without a demo package: the folders of the demo
        /// folder (Constant.PathDemos), by name; any of them can be installed for any model.
        /// </summary>
        public List<string> GetAvaiableDemos(BusinessModel businessModel)
        {
            if (!Directory.Exists(Constant.PathDemos))
                return new List<string>();
            return Directory.GetDirectories(Constant.PathDemos).Select(Path.GetFileName)
                .OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
