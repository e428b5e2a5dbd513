/*
 * Describes an introductory wizard step: it stores a caption, a message and a message margin, and
 * CreateNew builds a fresh IntroWizardSlide from them each time. Because CreateNew reads the
 * fields when it is called, a MessageMargin set after construction applies to every slide created
 * afterwards.
 */
using System;
using System.Windows;
namespace RalnoRa.GC.Views.Wizard
{

    public class IntroWizardObject : IWizardObject
    {
        public IntroWizardObject(WizardBarItem barItem, string caption, string message)
            : this(caption, message, barItem != null ? barItem.KeyId : null)
        {
            // This replaces the bar item built by the chained constructor, so a null barItem
            // leaves BarItem null and KeyId "Intro".
            BarItem = barItem;
        }

        public IntroWizardObject(string caption, string message, string keyId = null)
        {
            _caption = caption;
            _message = message;

            // A null key falls back to "Intro", but an empty string is kept as given.
            KeyId = keyId != null ? keyId : "Intro";
            BarItem = new WizardBarItem(KeyId, caption);
        }

        public IWizardSlide CreateNew()
        {
            return new IntroWizardSlide(KeyId, _caption, _message, _messageMargin);
        }
        public Type GetSlideType()
        {
            return typeof(IntroWizardSlide);
        }

        private string _caption;

        private string _message;

        private Thickness _messageMargin;


        public string KeyId
        {
            get;
            set;
        }

        public WizardBarItem BarItem
        {
            get;
            set;
        }
        public Thickness MessageMargin
        {
            get
            {
                return _messageMargin;
            }

            set
            {
                _messageMargin = value;
            }
        }
    }
}
