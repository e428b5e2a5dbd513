/*
 * Describes a wizard entry that creates its slide, reports the slide's type and holds a key and
 * bar item.
 */
using System;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.Wizard
{
    public interface IWizardObject
    {
        IWizardSlide CreateNew();
        Type GetSlideType();

        string KeyId { get; set; }
        WizardBarItem BarItem { get; set; }
    }
}
