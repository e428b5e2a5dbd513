/*
 * Presents an XDfree01 record as a vehicle. Every property reads or writes a string key, either
 * through the record's indexer or through its CustomValues dictionary, so the record stays the
 * only store of vehicle data. Getters fill in defaults when a key is absent: 0 for numbers,
 * DateTime.MinValue for dates and an empty string for the plate. The picture is loaded lazily from
 * a Guid stored in the record and cached on the instance. ToString assembles plate, brand, model
 * and the two upcoming dates.
 */
using System;
using System.Drawing;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(44989)]
    public class Vehicle
    {
        /// <summary>
        /// Static field, so assigning Locator replaces it for every Vehicle at once.
        /// </summary>
        private static IVehicleLocator _locator;
        private XDfree01 _vehicleData;
        /// <summary>
        /// Cache for Picture; stays null until LoadPicture succeeds, and also after a failed load.
        /// </summary>
        private Bitmap _picture;

        [System.ComponentModel.Browsable(false)]
        public static IVehicleLocator Locator
        {
            get { return Vehicle._locator; }
            set { Vehicle._locator = value; }
        }

        /// <summary>
        /// Keeps the given record itself, so setters here change that record. The record must be
        /// non-null, since every property dereferences it.
        /// </summary>
        public Vehicle(XDfree01 data)
        {
            _vehicleData = data;
        }

        /// <summary>
        /// Reads the picture value as text and asks PictureResourceManager for the bitmap only when
        /// that text parses as a Guid. Any exception is swallowed and leaves _picture null, so
        /// Picture tries again on its next access.
        /// </summary>
        private void LoadPicture()
        {
            if (_vehicleData["extrainfo.Picture"] != null)
            {
                try
                {
                    Guid val = Guid.Empty;
                    if (Guid.TryParse(_vehicleData["extrainfo.Picture"].ToString(), out val))
                    {
                        _picture = new RalnoRa.Business.PictureResourceManager().GetBitmap(val);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Exposes the wrapped record for callers that need keys with no typed property here.
        /// </summary>
        [RalnoRa.Utils.BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible | BrowsableFlagTypes.DefaultNotVisibleInObject)]
        public XDfree01 Data
        {
            get { return _vehicleData; }
        }

        [DisplayNameLocalized(44990)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        public string LicensePlate
        {
            get
            {
                // The Matricula key takes precedence; the foreign plate is returned only when that
                // key is missing. A key that is present with a null value returns null, not the
                // empty string, because casting null to string succeeds.
                if (_vehicleData.CustomValues != null)
                {
                    if (_vehicleData.CustomValues.ContainsKey("BaseInfo.Matricula"))
                    {
                        return (string)_vehicleData.CustomValues["BaseInfo.Matricula"];
                    }
                    if (_vehicleData.CustomValues.ContainsKey("BaseInfo.MatriculaEstrangeira"))
                    {
                        return (string)_vehicleData.CustomValues["BaseInfo.MatriculaEstrangeira"];
                    }
                }
                return "";
            }
        }

        [DisplayNameLocalized(44991)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        public string Brand
        {
            get { return (string)_vehicleData["baseinfo.Marca"]; }
            set { _vehicleData["baseinfo.Marca"] = value; }
        }

        [DisplayNameLocalized(44992)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        public string Model
        {
            get { return (string)_vehicleData["baseinfo.Modelo"]; }
            set { _vehicleData["baseinfo.Modelo"] = value; }
        }

        [DisplayNameLocalized(44993)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        public string Colour
        {
            get { return (string)_vehicleData["BaseInfo.Cor"]; }
            set { _vehicleData["BaseInfo.Cor"] = value; }
        }

        [DisplayNameLocalized("Kms")]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        public int Kms
        {
            get
            {
                // A missing key gives 0. Otherwise the stored object must be a boxed int, because
                // unboxing a long, decimal or string throws InvalidCastException. CylinderCapacity
                // and HorsePower follow the same rule.
                object value = _vehicleData["ExtraInfo.Kms"];
                if (value == null)
                    return 0;
                return (int)value;
            }
            set { _vehicleData["ExtraInfo.Kms"] = value; }
        }

        [DisplayNameLocalized(44994)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        public DateTime LicensePlateDate
        {
            get
            {
                // Uses else-if, so when DataMatricula exists but holds null the getter returns
                // MinValue without falling back to the foreign date. MinValue also stands for a
                // record with no CustomValues.
                if (_vehicleData.CustomValues != null)
                {
                    object val = null;

                    if (_vehicleData.CustomValues.ContainsKey("BaseInfo.DataMatricula"))
                    {
                        val = _vehicleData.CustomValues["BaseInfo.DataMatricula"];
                    }
                    else if (_vehicleData.CustomValues.ContainsKey("BaseInfo.DataMatriculaEstrangeira"))
                    {
                        val = _vehicleData.CustomValues["BaseInfo.DataMatriculaEstrangeira"];
                    }

                    if (val == null)
                    {
                        return DateTime.MinValue;
                    }
                    return (DateTime)val;
                }
                return DateTime.MinValue;
            }
            set
            {
                // Writes only when one of the checked keys is already present; otherwise the
                // assignment is dropped. CustomValues must be non-null here, since it is
                // dereferenced without a check.
                if (_vehicleData.CustomValues.ContainsKey("BaseInfo.DataMatricula"))
                {
                    _vehicleData.CustomValues["BaseInfo.DataMatricula"] = value;
                }
                else if (_vehicleData.CustomValues.ContainsKey("baseinfo.DataMatriculaEstrangeira"))
                {
                    _vehicleData.CustomValues["BaseInfo.DataMatriculaEstrangeira"] = value;
                }
            }
        }

        [DisplayNameLocalized(44995)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        public string VIN
        {
            get { return (string)_vehicleData["baseinfo.NChassi"]; }
            set { _vehicleData["baseinfo.NChassi"] = value; }
        }

        [DisplayNameLocalized(44996)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        public int CylinderCapacity
        {
            get
            {
                object value = _vehicleData["BaseInfo.Cilindrada"];
                if (value == null)
                    return 0;
                return (int)value;
            }
            set { _vehicleData["BaseInfo.Cilindrada"] = value; }
        }

        [DisplayNameLocalized(44997)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        public int HorsePower
        {
            get
            {
                object value = _vehicleData["BaseInfo.Potencia"];
                if (value == null)
                    return 0;
                return (int)value;
            }
            set { _vehicleData["BaseInfo.Potencia"] = value; }
        }

        [DisplayNameLocalized(44998)]
        [BrowsableFlags(BrowsableFlagTypes.InQuicksearchesNotDefault | BrowsableFlagTypes.DefaultNotVisible)]
        public Bitmap Picture
        {
            get
            {
                // Calls LoadPicture only while the record has a picture value and nothing is
                // cached yet. A record without that value returns null.
                if (_vehicleData["extrainfo.Picture"] != null && _picture == null)
                {
                    LoadPicture();
                }
                return _picture;
            }
        }

        [DisplayNameLocalized(44999)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        public DateTime NextInspection
        {
            get
            {
                // MinValue is the result when the key is missing. Date drops the time of day, so a
                // stored value at 14:30 comes back as midnight of the same day. NextRevision
                // follows the same steps.
                DateTime val = DateTime.MinValue;

                if (_vehicleData["extrainfo.ProximaInspecao"] != null)
                {
                    val = (DateTime)_vehicleData["extrainfo.ProximaInspecao"];
                }
                return val.Date;
            }
        }

        [DisplayNameLocalized(45000)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        public DateTime NextRevision
        {
            get
            {
                DateTime val = DateTime.MinValue;

                if (_vehicleData["extrainfo.ProximaRevisao"] != null)
                {
                    val = (DateTime)_vehicleData["extrainfo.ProximaRevisao"];
                }
                return val.Date;
            }
        }

        [DisplayNameLocalized(45001)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches | BrowsableFlagTypes.InReports)]
        public string Fuel
        {
            get { return (string)_vehicleData["BaseInfo.Combustivel"]; }
            set { _vehicleData["BaseInfo.Combustivel"] = value; }
        }

        public override string ToString()
        {
            // Label texts use the same translation ids as the NextRevision and NextInspection
            // display names, and both dates print as day-month-year. A vehicle with neither date
            // set shows the formatted DateTime.MinValue for each.
            return string.Format("{0} - {1} {2} " + RalnoRa.Utils.Localization.Language.Translate(45000) + ": {3:dd-MM-yyyy} " + RalnoRa.Utils.Localization.Language.Translate(44999) + ": {4:dd-MM-yyyy} ", LicensePlate, Brand, Model, NextRevision, NextInspection);
        }
    }
}
