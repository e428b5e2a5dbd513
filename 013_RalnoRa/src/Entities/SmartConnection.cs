using System;
using System.ComponentModel;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A connection to an outside service or device (cloud, XDSoba, invoice importer, B2B, device
    /// credentials) as the smart connections list shows it: its kind, a primary and a secondary
    /// description, and whether it is active or expired.
    /// </summary>
    public abstract class SmartConnection : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public abstract SmartConnectionType Type { get; set; }

        public abstract string CredentialDescription { get; }

        public abstract string CredentialExtraDescription { get; }

        public virtual bool IsExpired { get; set; }

        public virtual bool Active { get; set; }

        /// <summary>The connection is being read or installed in the background (its commands wait).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsUpdating { get; set; }

        /// <summary>
        /// The type edited for this connection.
        /// </summary>
        public virtual Type ModelType => GetType();

        public abstract SmartConnection Clone();

        /// <summary>
        /// Same connection settings as the given object.
        /// </summary>
        public abstract bool IsEqual(object obj);

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
