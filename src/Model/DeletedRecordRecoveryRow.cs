/*
 * A row model for the deleted-records recovery grid. The recovery service fills it from a
 * RecordDataModel, and the grid shows it using the ReadOnly, GridCentre and GridHidden attributes.
 * Every setter only stores its value in the backing field.
 */
using System;
using System.ComponentModel;

namespace BralaNex.Model
{
    public class DeletedRecordRecoveryRow : TrackChangeProperties
    {
        private bool _recover;
        private long _recordId;
        private string _reasonForReading;
        private string _station;
        private DateTime? _recordDate;
        private string _recordedBy;
        private string _comment;
        private int _dataInputs;
        private DateTime? _deletedDate;
        private RecordDataModel _source;

        /// <summary>
        /// The only property without ReadOnly, so it is the checkbox the user edits.
        /// RecoverRecordsAsync restores just the rows where it is true.
        /// </summary>
        public bool Recover
        {
            get { return _recover; }
            set { _recover = value; }
        }

        [ReadOnly(true)]
        [GridCentre]
        public long RecordId
        {
            get { return _recordId; }
            set { _recordId = value; }
        }

        [ReadOnly(true)]
        public string ReasonForReading
        {
            get { return _reasonForReading; }
            set { _reasonForReading = value; }
        }

        [ReadOnly(true)]
        public string Station
        {
            get { return _station; }
            set { _station = value; }
        }

        [GridCentre]
        [ReadOnly(true)]
        public DateTime? RecordDate
        {
            get { return _recordDate; }
            set { _recordDate = value; }
        }

        [ReadOnly(true)]
        public string RecordedBy
        {
            get { return _recordedBy; }
            set { _recordedBy = value; }
        }

        [ReadOnly(true)]
        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        [ReadOnly(true)]
        [GridCentre]
        public int DataInputs
        {
            get { return _dataInputs; }
            set { _dataInputs = value; }
        }

        [ReadOnly(true)]
        [GridCentre]
        public DateTime? DeletedDate
        {
            get { return _deletedDate; }
            set { _deletedDate = value; }
        }

        /// <summary>
        /// Holds the full deleted model behind the row, hidden from the grid.
        /// </summary>
        [GridHidden]
        public RecordDataModel Source
        {
            get { return _source; }
            set { _source = value; }
        }

        /// <summary>
        /// Returns RecordId as text, so record 42 gives "42".
        /// </summary>
        public override string IdString
        {
            get { return RecordId.ToString(); }
        }
    }
}
