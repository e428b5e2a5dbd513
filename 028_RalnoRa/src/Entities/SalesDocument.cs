using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.CommonStructures;
using RalnoRa.Entities.SAFT;
using RalnoRa.Localization;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(37378)]
    public class PurchaseDocument : ItemTransactionDocument
    {
    }
}
