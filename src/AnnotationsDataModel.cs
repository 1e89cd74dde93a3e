/*
 * Holds one dated note on a plan as a row of the Annotations table, with a display text made from
 * its date and note. It refreshes its stored fields from a JSON object whose keys are Id, PlanId,
 * Date, DateSpecific and Note; fields absent from that JSON, such as the recorder, version and
 * active flag, keep their values.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using BralaNex.Model;

namespace BralaNex
{
    [Serializable, Table("Annotations")]
    public class AnnotationsDataModel : TrackChangeProperties
    {
        [GridHidden, PrimaryKey]
        public Guid Id { get; set; }

        public Guid PlanId { get; set; }

        public Guid RecordedById { get; set; }

        [GridHidden, SQLite.Ignore]
        public string RecordedByUserName { get; set; }

        public DateTime Date { get; set; }

        [GridHidden, SQLite.Ignore]
        public DateTime LocalDate
        {
            // ToLocalTime treats a Date whose Kind is Unspecified as UTC, so a stored value is
            // shifted by the local offset.
            get { return Date.ToLocalTime(); }
        }

        public bool DateSpecific { get; set; }

        public string Note { get; set; }

        public string Version { get; set; }

        public override string ToString()
        {
            return DisplayValue;
        }

        public bool IsActive { get; set; }

        [SQLite.Ignore]
        public string DisplayValue
        {
            get
            {
                // Only the calendar part of Date is shown, in the current culture's short format,
                // followed by the note.
                return $"{Date.Date.ToShortDateString()}: {Note}";
            }
        }

        public override void SetIdIfNeeded()
        {
            if (Id == Guid.Empty)
                Id = Guid.NewGuid();
        }

        public override void UpdateFromJSON(string jsonString)
        {
            dynamic dynamicObject = JsonConvert.DeserializeObject(jsonString);

            // Guid.Parse throws on an id that is not a GUID, whereas PlanId and Date below keep
            // their old values when they do not parse.
            this.Id = Guid.Parse(dynamicObject.Id.ToString());

            Guid planId;
            if (Guid.TryParse(dynamicObject.PlanId.ToString(), out planId))
            {
                this.PlanId = planId;
            }

            DateTime dateTime;
            if (DateTime.TryParse(dynamicObject.Date.ToString(), out dateTime))
            {
                this.Date = dateTime;
            }

            this.DateSpecific = dynamicObject.DateSpecific;
            this.Note = dynamicObject.Note.ToString();
        }

        public override string IdString { get { return Id.ToString(); } }
    }
}
