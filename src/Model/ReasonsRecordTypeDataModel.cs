using SQLite;
using System;

namespace BralaNex.Model
{
    /// <summary>
    /// Link table pairing a reading reason with a record type; each row is one pairing under its
    /// own auto-increment key.
    /// </summary>
    [Serializable]
    [Table("ReasonsRecordTypes")]
    public class ReasonsRecordTypeDataModel : TrackChangeProperties
    {
        [GridHidden]
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        [GridHidden]
        public int ReasonId { get; set; }
        public int RecordTypeId { get; set; }

        /// <summary>
        /// Mainly used for debugging purposes. Allows a quick view of values in a textbox.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Semicolon-joined for quick inspection, for example reason 3 and record type 7 give
            // "3;7".
            return $"{ReasonId};{RecordTypeId}";
        }
        /// <summary>
        /// Fills the link row from the JSON.
        /// </summary>
        public override void UpdateFromJSON(string jsonString)
        {
            Newtonsoft.Json.JsonConvert.PopulateObject(jsonString, this);
        }
    }
}
