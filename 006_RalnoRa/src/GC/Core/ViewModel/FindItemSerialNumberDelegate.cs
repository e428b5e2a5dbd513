/*
 * Callback that looks up a serial number from a value, identifier, type, scope flag, item,
 * attribute and box id, and returns a bool.
 */
using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public delegate bool FindItemSerialNumberDelegate(string value, int identifier, int serialNumberType, bool isGlobal, string itemKeyId, string attributeCode, Guid serialNumberBoxGuid);
}
