using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The fast demo screen: the demos of the demo folder (Constant.PathDemos) and the one to
    /// import (the first, unless chosen), whose MySQL dump ("mysql.demo" of its folder, as a new
    /// database's demo) replaces the data of the current database.
    /// </summary>
    public class FastDemoViewModel
    {
        public FastDemoViewModel()
        {
            Demos = Directory.Exists(Constant.PathDemos)
                ? Directory.GetDirectories(Constant.PathDemos).Select(Path.GetFileName).OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList()
                : new List<string>();
            CurrentDemo = Demos.FirstOrDefault();
        }

        public List<string> Demos { get; private set; }

        public string CurrentDemo { get; set; }

        /// <summary>Restores the current demo's dump; throws when there is none or it fails.</summary>
        public void ImportCurrentDemo()
        {
            if (string.IsNullOrEmpty(CurrentDemo))
                throw new InvalidOperationException("No demo found at: " + Constant.PathDemos);
            string path = Path.Combine(Constant.PathDemos, StringUtils.GetClearString(CurrentDemo), "mysql.demo");
            if (!new DemoDataUtil().RestoreMysqlDump(path))
                throw new InvalidOperationException("Demo not imported: " + path);
        }
    }
}
