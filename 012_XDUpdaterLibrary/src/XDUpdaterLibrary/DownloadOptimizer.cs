/*
 * Reduces a server file list to one operation per file path, keeping the highest-version entry for
 * each path, so a file changed in several versions is applied only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XDUpdaterLibrary
{
    public static class DownloadOptimizer
    {
        public static List<UpdateOperation> Optimize(List<UpdateOperation> downloadList)
        {
            // Sorting before grouping makes First() the newest entry. For example, a.dll at
            // versions 3 and 5 sorts as 5 then 3, and only version 5 is kept.
            downloadList =  downloadList.OrderByDescending(download => download.Version)
                                        .GroupBy(download => download.FilePath) // filepath ensures uniqueness of files...
                                        .Select(download => download.First())
                                        .ToList(); // data comes out in descending version order
            return downloadList;
        }
    }
}
