/*
 * A template selector with no members, so base selection applies unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.GC.Utils
{
    public class CardTemplateSelector : DataTemplateSelector
    {

    }


}
