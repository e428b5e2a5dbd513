/*
 * Describes one server-issued step: a file or folder path, what to do with it, its download URL
 * and per-country mirrors, and the version it belongs to.
 */
using System;
using System.Collections.Generic;

namespace XDUpdaterLibrary
{
    public class UpdateOperation
    {
        public string Url { get; set; }
        public int Version { get; set; }
        public string Id { get; set; }
        public int App { get; set; }
        public string CheckSum { get; set; }
        public string FilePath { get; set; }
        public List<RENRELOR.Mirror> Mirrors { get; set; }
        public OperationType Type { get; set; }

        protected UpdateOperation()
        {
        }
    }
}
