/*
 * Edits the second-screen settings: the constructor loads a SecondScreenConfig through
 * ConfigProvider, the view binds to it and to the list of screen indices, and SaveSetting writes
 * it back. A successful save shows a confirmation, reloads the settings from storage and raises
 * CloseViewRequest so the hosting control can close; a failed save shows an error and leaves the
 * view open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.Data;
using System.Windows.Forms;

namespace RalnoRa.GC.Core.ViewModel
{
    public class SecondScreenConfigViewModel : ViewModelBase
    {
        #region "Events"
        /// <summary>
        /// Raised only after a successful save.
        /// </summary>
        public event EventHandler<EventArgs> CloseViewRequest;
        #endregion

        #region "Constructor"
        public SecondScreenConfigViewModel()
        {
            LoadSetting();
        }
        #endregion

        #region "Properties" 

        public SecondScreenConfig SecondScreenConfig { get; set; }

        public override Type ModelType { get { return typeof(SecondScreenConfigViewModel); } }
        public override string Title { get { return Language.Translate(47063); } }
        public override MenuGroups Menu { get { return null; } }
        public override PresenterBase BasePresenter { get { return null; } }
        public override object BaseModel { get { return null; } }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }
        #endregion

        #region "Auxiliar Properties"  
        
        /// <summary>
        /// Zero-based index of each connected display, read afresh on every get; two monitors, for
        /// example, give [0, 1].
        /// </summary>
        public List<int> ScreenList {
            get
            {
                return Screen.AllScreens.Select((s, index) => index).ToList();
            }
        }

        #endregion

        #region "Public Methods"  

        /// <summary>
        /// Returns the provider's result; an exception is logged and reported as false with no
        /// message to the user.
        /// </summary>
        public bool SaveSetting()
        {
            try
            {
                ConfigProvider provider = new ConfigProvider();
                var result = provider.Save(SecondScreenConfig);
                if (result)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(67), Language.Translate(41637));//Configuración guardada.
                    LoadSetting();
                    CloseViewRequest?.Invoke(this, EventArgs.Empty); //Notamos al control para cerrar la ventana.
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41638), Language.Translate(42527));//Ha habido un error al guardar.
                }
                return result;
            }
            catch (Exception exc)
            {
                RalnoRa.Utils.Log.Write(exc);
                return false;
            }
        }
                
        /// <summary>
        /// A fresh default object is kept when no stored config exists or reading it fails, so
        /// SecondScreenConfig is set after a normal run; if the provider throws, the error is
        /// logged and the previous value stays.
        /// </summary>
        public void LoadSetting()
        {
            try
            {
                ConfigProvider provider = new ConfigProvider();

                SecondScreenConfig settings = new SecondScreenConfig();
                if (provider.ConfigExists(settings) && provider.Get(settings))
                    SecondScreenConfig = settings;
                else
                   SecondScreenConfig = new SecondScreenConfig();
            }
            catch (Exception exc)
            {
                RalnoRa.Utils.Log.Write(exc);
            }
        }
        #endregion
    }   
}
