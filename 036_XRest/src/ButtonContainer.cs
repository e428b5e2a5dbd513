/*
 * Base container that only stores a BindingKey through a virtual property and offers a virtual
 * Click that does nothing, so subclasses override either one to add behaviour.
 */
using Gdk;
using Gtk;
using Pango;
using RalnoRa.Utils;

namespace  XRest
{
    public class ButtonContainer : BinContainer
    {
        private BindingKey _bindingKey;

        public virtual BindingKey BindingKey
        {
            get
            {
                return _bindingKey;
            }
            set
            {
                _bindingKey = value;
            }
        }

        #region Ctors and Destructors
        #region Public
        public ButtonContainer()
        {

        }

        #endregion I Public
        #endregion I Ctors and Destructors

        #region Public Methods
        public virtual void Click()
        { }
        #endregion I Public Methods
    }
}
