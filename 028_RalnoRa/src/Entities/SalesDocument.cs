/*
 * Declares a purchase document that adds no members to ItemTransactionDocument, only a
 * ClassTranslation attribute.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Entities.SAFT;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(37378)]
    public class PurchaseDocument : ItemTransactionDocument
    {
    }
}
