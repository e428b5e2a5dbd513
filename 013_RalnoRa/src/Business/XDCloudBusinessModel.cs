/*
 * Loads a saved XDCloud configuration and keeps two entities: the loaded one, kept only when its
 * Account equals _userName, and a working entity that callers edit through the XDCloud property.
 * The manager is built from the loaded entity, while the credential send and update calls pass it
 * the working entity. Web API service download, extract, install, cleanup and verify calls all go
 * to one XDWebApiBusinessModel instance.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Framework;
using RalnoRa.Business.XDCloud;

namespace RalnoRa.Business
{
    public class XDCloudBusinessModel
    {
        /// <summary>
        /// Working entity; Pass and MainStorePass are null once the constructor finishes.
        /// </summary>
        private RalnoRa.Entities.XDCloud _xdCloud;
        /// <summary>
        /// Saved configuration; null when nothing was loaded or when it belongs to another account.
        /// </summary>
        private RalnoRa.Entities.XDCloud _originalXdCloud;
        private XDCloudManager _xdCloudManager;

        private string _userName = SolroMex.Number;

        private XDWebApiBusinessModel _xdWebApi = new XDWebApiBusinessModel();

        #region constructor

        public XDCloudBusinessModel()
        {
            _originalXdCloud = RalnoRa.Framework.ConfigHelper.Load<RalnoRa.Entities.XDCloud>(RalnoRa.Entities.XDCloud.IConfigId);
            if (_originalXdCloud == null)
            {
                _xdCloud = new RalnoRa.Entities.XDCloud()
                {
                    Account = _userName
                };
            }
            else if (_originalXdCloud.Account == _userName)
            {
                _xdCloud = (RalnoRa.Entities.XDCloud)_originalXdCloud.Clone();
            }
            else
            {
                _originalXdCloud = null;

                _xdCloud = new RalnoRa.Entities.XDCloud()
                {
                    Account = _userName
                };
            }

            // Cleared in every branch, so the working entity never carries these values over from
            // the saved configuration.
            _xdCloud.Pass = null;
            _xdCloud.MainStorePass = null;

            _xdCloudManager = new XDCloudManager(_originalXdCloud);
            // The returned status string is discarded here; VerifyWebApiService returns it to
            // callers.
            _xdWebApi.VerifyService();
        }

        #endregion

        #region properties

        public bool HasAccount
        {
            get
            {
                // True only when a saved configuration for _userName was loaded.
                return _originalXdCloud != null;
            }
        }

        public bool WebapiInstalled
        {
            get { return _xdWebApi.Installed; }
        }

        public RalnoRa.Entities.XDCloud XDCloud
        {
            get
            {
                return _xdCloud;
            }
        }

        public XDCloudManager XDCloudManager
        {
            get
            {
                return _xdCloudManager;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Both credential calls give the manager the working entity, not the saved one.
        /// </summary>
        public bool SendCredentials(bool withEdit)
        {
            return _xdCloudManager.SendCredentials(_xdCloud, withEdit);
        }
        public bool UpdateCredentials(bool withEdit)
        {
            return _xdCloudManager.UpdateCredentials(_xdCloud, withEdit);
        }
        public bool DownloadWebApiServiceZip()
        {
            return _xdWebApi.DownloadZip();
        }
        public bool ExtractWebApiServiceZip()
        {
            return _xdWebApi.ExtractZip();
        }
        public bool InstallWebApiService()
        {
            return _xdWebApi.Install(-1);
        }
        public bool CleanWebApiServiceTmpfiles()
        {
            return _xdWebApi.CleanTmpfiles();
        }
        public string VerifyWebApiService()
        {
            return _xdWebApi.VerifyService();
        }

        #endregion
    }
}
