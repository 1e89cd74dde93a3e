using System;
using SQLite;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BralaNex.Model
{
    // ---------------------------------------------------------------------
    // Data Model Classes
    // ---------------------------------------------------------------------
    
    #region General

    /// <summary>
    /// Measurement method (e.g "Discrete", "Continuous")
    /// </summary>
    [Serializable]
    // Local
    [Table("MeasurementMethods")]
    public class MeasurementMethodDataModel : TrackChangeProperties
    {
        private int m_id = 0;
        /// <summary>
        /// Id of the local record in the database
        /// </summary>
        [PrimaryKey, AutoIncrement, GridHidden]
        public int Id
        {
            get { return m_id; }
            set
            {
                if (m_id != value)
                {
                    PropertyValueChanging();
                    m_id = value;
                    PropertyValueChanged();
                }
            }
        }
        /// <summary>
        /// Gives the integer key as text, for example Id 12 gives "12".
        /// </summary>
        public override string? IdString => Id.ToString();

        private string? m_name;

        /// <summary>
        /// Name of the measurement method
        /// </summary>
        public string? Name
        {
            get { return m_name; }
            set
            {
                // The setters raise the change notifications only when the value actually differs,
                // so assigning the same value never marks the record changed.
                if (m_name != value)
                {
                    PropertyValueChanging();
                    m_name = value;
                    PropertyValueChanged();
                }
            }
        }

        private bool m_isActive = true;

        /// <summary>
        /// Whether or instrument is available for selection into projects
        /// </summary>
        [GridColumnWidth(70), GridCentre]
        public bool IsActive
        {
            get { return m_isActive; }
            set
            {
                if (m_isActive != value)
                {
                    PropertyValueChanging();
                    m_isActive = value;
                    PropertyValueChanged();
                }
            }
        }


        /// <summary>
        /// String representation
        /// </summary>
        /// <returns>Name</returns>
        public override string? ToString()
        {
            // Null, empty or whitespace names show as "*Method*" so a list never shows a blank
            // row.
            return (string.IsNullOrWhiteSpace(Name)) ? "*Method*" : Name;
        }

        /// <summary>
        /// Update properties from json string. It will be used when refresh offline data
        /// </summary>
        /// <param name="jsonString"></param>
        public override void UpdateFromJSON(string jsonString)
        {
            JToken token = JToken.Parse(jsonString);
            JObject? obj = token.ToObject<JObject>();
            if (obj is null)
                return;

            // Convert.ToDateTime and Convert.ToBoolean pass a missing key as null and return
            // DateTime.MinValue or false rather than throwing.
            UpdatedAt = Convert.ToDateTime(obj["DateEdited"]);

            Name = (string?)obj["Name"];
            // A missing IsActive field makes the method inactive, because Convert.ToBoolean of
            // null is false.
            IsActive = Convert.ToBoolean(obj["IsActive"]);
        }
    }

    /// <summary>
    /// Instrument record that can be used for measurements
    /// </summary>
    [Serializable]
    // Local
    [Table("Instruments")]
    public class InstrumentDataModel : TrackChangeProperties
    {
        /// <summary>
        /// Instrument keys are long, while MeasurementMethodId stays int to match
        /// MeasurementMethodDataModel.Id.
        /// </summary>
        private long m_id = 0;
        /// <summary>
        /// Id of the local record in the database
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long Id
        {
            get { return m_id; }
            set
            {
                if (m_id != value)
                {
                    PropertyValueChanging();
                    m_id = value;
                    PropertyValueChanged();
                }
            }
        }
        public override string? IdString => Id.ToString();

        private int m_measurementMethodId = 0;
        /// <summary>
        /// Id of associated measurement method (In the server: "MeasurementMethod")
        /// </summary>
        public int MeasurementMethodId
        {
            get { return m_measurementMethodId; }
            set
            {
                if (m_measurementMethodId != value)
                {
                    PropertyValueChanging();
                    m_measurementMethodId = value;
                    PropertyValueChanged();
                }
            }
        }

        private string? m_name;
        /// <summary>
        /// Name of the instrument
        /// </summary>
        public string? Name
        {
            get { return m_name; }
            set
            {
                if (m_name != value)
                {
                    PropertyValueChanging();
                    m_name = value;
                    PropertyValueChanged();
                }
            }
        }

        private string? m_measurementUnit;
        /// <summary>
        /// Measurement Unit of the instrument
        /// </summary>
        public string? MeasurementUnit
        {
            get { return m_measurementUnit; }
            set
            {
                if (m_measurementUnit != value)
                {
                    PropertyValueChanging();
                    m_measurementUnit = value;
                    PropertyValueChanged();
                }
            }
        }

        private string? m_serialNumber;
        /// <summary>
        /// Serial number of the instrument
        /// </summary>
        public string? SerialNumber
        {
            get { return m_serialNumber; }
            set
            {
                if (m_serialNumber != value)
                {
                    PropertyValueChanging();
                    m_serialNumber = value;
                    PropertyValueChanged();
                }
            }
        }

        private string? m_comment;
        /// <summary>
        /// Comment of the instrument
        /// </summary>
        public string? Comment
        {
            get { return m_comment; }
            set
            {
                if (m_comment != value)
                {
                    PropertyValueChanging();
                    m_comment = value;
                    PropertyValueChanged();
                }
            }
        }

        private DateTime? m_lastCalibratedOn = null;
        /// <summary>
        /// Last calibrated time of instrument
        /// </summary>
        public DateTime? LastCalibratedOn
        {
            get { return m_lastCalibratedOn; }
            set
            {
                if (m_lastCalibratedOn != value)
                {
                    PropertyValueChanging();
                    m_lastCalibratedOn = value;
                    PropertyValueChanged();
                }
            }
        }

        private BindingList<InstrumentCorrectionDataModel>? m_instrumentCorrections;
        /// <summary>
        /// Binding list of instrument corrections
        /// </summary>
        [Ignore]
        public BindingList<InstrumentCorrectionDataModel>? InstrumentCorrections
        {
            get { return m_instrumentCorrections; }
            set
            {
                if (m_instrumentCorrections != value)
                {
                    PropertyValueChanging();
                    m_instrumentCorrections = value;
                    PropertyValueChanged();
                }
            }
        }

        private bool m_isActive = true;

        /// <summary>
        /// Whether or instrument is available for selection into projects
        /// </summary>
        public bool IsActive
        {
            get { return m_isActive; }
            set
            {
                if (m_isActive != value)
                {
                    PropertyValueChanging();
                    m_isActive = value;
                    PropertyValueChanged();
                }
            }
        }

        /// <summary>
        /// String representation
        /// </summary>
        /// <returns>Name</returns>
        public override string? ToString()
        {
            return (string.IsNullOrWhiteSpace(Name)) ? "*Item*" : Name;
        }

        /// <summary>
        /// Load associated list tables from local db
        /// </summary>
        /// <param name="db">SQLite connection object</param>
        public override void LoadOfflineChildRows(SQLite.SQLiteConnection? db = null)
        {
            base.LoadOfflineChildRows(db);
            // db is dereferenced without a check, so callers must pass a connection despite the
            // null default.
            var instrumentCorrections = db.Table<InstrumentCorrectionDataModel>().Where(x => x.InstrumentId == Id).ToList();

            // The list is always replaced, so an instrument without corrections ends with an empty
            // list rather than null.
            InstrumentCorrections = new BindingList<InstrumentCorrectionDataModel>();
            foreach (InstrumentCorrectionDataModel item in instrumentCorrections)
            {
                InstrumentCorrections.Add(item);
            }
        }

        /// <summary>
        /// Save or update associated list tables to local db. It will be used when synchronizing data with server
        /// </summary>
        /// <param name="db">SQLite connection object</param>
        public override void SaveOfflineChildRows(SQLite.SQLiteConnection? db = null)
        {
            // A null list means the corrections were never loaded; returning here keeps stored
            // rows from being deleted.
            if (InstrumentCorrections is null) return;

            // All stored corrections for this instrument are removed first, so rows dropped from
            // the list disappear and the list fully replaces the table contents.
            db.Table<InstrumentCorrectionDataModel>().Where(x => x.InstrumentId == Id).Delete();

            foreach (InstrumentCorrectionDataModel corr in InstrumentCorrections)
            {
                // Id must already hold the saved instrument key, otherwise the corrections get
                // linked to the default 0.
                corr.InstrumentId = Id;
                // A new correction (Id 0) is inserted, so the store gives it its own key.
                if (corr.Id == 0) db.Insert(corr); else db.InsertOrReplace(corr);
            }
        }

        /// <summary>
        /// Update properties from json string. It will be used when refresh offline data
        /// </summary>
        /// <param name="jsonString">json string data</param>
        public override void UpdateFromJSON(string jsonString)
        {
            JToken token = JToken.Parse(jsonString);
            JObject? obj = token.ToObject<JObject>();
            if (obj is null)
                return;

            UpdatedAt = Convert.ToDateTime(obj["DateEdited"]);

            // The explicit int cast throws when MeasurementMethodId is missing or null, unlike the
            // Convert calls used for other fields.
            MeasurementMethodId = (int)obj["MeasurementMethodId"];
            Name = (string?)obj["Name"];
            MeasurementUnit = (string?)obj["MeasurementUnit"];
            SerialNumber = (string?)obj["SerialNumber"];
            Comment = (string?)obj["Comment"];
            // A missing or null LastCalibratedOn leaves the value null.
            LastCalibratedOn = (DateTime?)obj["LastCalibratedOn"];
            IsActive = Convert.ToBoolean(obj["IsActive"]);
        }
    }

    /// <summary>
    /// Instrument correction model
    /// </summary>
    [Serializable]
    [Table("InstrumentCorrections")]
    public class InstrumentCorrectionDataModel : TrackChangeProperties
    {
        private long m_id = 0;
        /// <summary>
        /// Id of the local record in the database
        /// </summary>
        [PrimaryKey, AutoIncrement, GridHidden]
        public long Id
        {
            get { return m_id; }
            set
            {
                if (m_id != value)
                {
                    PropertyValueChanging();
                    m_id = value;
                    PropertyValueChanged();
                }
            }
        }

        private long m_instrumentId = 0;
        /// <summary>
        /// Id of associated instrument
        /// </summary>
        [GridHidden]
        public long InstrumentId
        {
            get { return m_instrumentId; }
            set
            {
                if (m_instrumentId != value)
                {
                    PropertyValueChanging();
                    m_instrumentId = value;
                    PropertyValueChanged();
                }
            }
        }

        private double m_indicatedValue = 0;
        /// <summary>
        /// Value indicated by instrument
        /// </summary>
        public double IndicatedValue
        {
            get { return m_indicatedValue; }
            set
            {
                if (m_indicatedValue != value)
                {
                    PropertyValueChanging();
                    m_indicatedValue = value;
                    PropertyValueChanged();
                }
            }
        }

        private double m_correction = 0;
        /// <summary>
        /// Correction to the indicated value
        /// </summary>
        public double Correction
        {
            get { return m_correction; }
            set
            {
                if (m_correction != value)
                {
                    PropertyValueChanging();
                    m_correction = value;
                    PropertyValueChanged();
                }
            }
        }

        /// <summary>
        /// String representation
        /// </summary>
        /// <returns>Name</returns>
        public override string? ToString()
        {
            // A double's text is never blank, so this always returns the indicated value, for
            // example 2.5 gives "2.5" in the current culture.
            return (string.IsNullOrWhiteSpace(IndicatedValue.ToString())) ? "*Item*" : IndicatedValue.ToString();
        }

        /// <summary>
        /// Update properties from json string. It will be used when refresh offline data
        /// </summary>
        /// <param name="jsonString">json string data</param>
        public override void UpdateFromJSON(string jsonString)
        {
            JToken token = JToken.Parse(jsonString);
            JObject? obj = token.ToObject<JObject>();
            if (obj is null)
                return;

            // Only the indicated value and correction come from the JSON; InstrumentId and the
            // edit fields are left as they were.
            IndicatedValue = Convert.ToDouble(obj["IndicatedValue"]);
            Correction = Convert.ToDouble(obj["Correction"]);
        }
    }
    #endregion
}
