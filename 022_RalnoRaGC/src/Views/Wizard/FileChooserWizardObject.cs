/*
 * Holds the caption, dialog title and file filter for a file-picking wizard step, and CreateNew
 * passes their current values into a new FileChooserWizardSlide. Changes made through the
 * properties therefore reach only slides created after the change. Nothing here assigns BarItem,
 * so it stays null unless the caller sets it.
 */
using System;

namespace RalnoRa.GC.Views.Wizard
{
    public class FileChooserWizardObject : IWizardObject
    {
        string _caption;
        string _title;
        string _filter;
        public FileChooserWizardObject(string caption, string title, string filter, string keyId = null)
        {
            // Unlike the intro step, a missing key is not replaced by a default, so KeyId can stay
            // null.
            KeyId = keyId;
            _caption = caption;
            _title = title;
            _filter = filter;
        }
        public IWizardSlide CreateNew()
        {
            return new FileChooserWizardSlide(_caption, _title, _filter, KeyId);
        }
        public Type GetSlideType()
        {
            return typeof(FileChooserWizardSlide);
        }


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

        public string Caption
        {
            get
            {
                return _caption;
            }

            set
            {
                _caption = value;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                _title = value;
            }
        }

        public string Filter
        {
            get
            {
                return _filter;
            }

            set
            {
                _filter = value;
            }
        }
    }
}
