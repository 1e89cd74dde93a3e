using Newtonsoft.Json;
using SQLite;
using System;
using BralaNex.Model;

namespace BralaNex
{
    /// <summary>
    /// The shapes made from a level plan's GeoJSON, one record per plan and workspace; stored in the
    /// LevelPolygons table.
    /// </summary>
    [Serializable, Table("LevelPolygons")]
    public class LevelPolygonDataModel : TrackChangeProperties
    {
        [PrimaryKey, GridHidden]
        public Guid Id { get; set; }

        public Guid LevelPlanId { get; set; }

        public Guid WorkspaceId { get; set; }

        public string CreatedBy { get; set; }

        public string ModifiedBy { get; set; }

        public DateTime CreatedUtc { get; set; }

        public DateTime ModifiedUtc { get; set; }

        /// <summary>
        /// The polygons in the layout that ProcessPolygons writes.
        /// </summary>
        public byte[] PolygonRawData { get; set; }

        public override string IdString => Id.ToString();

        public override void UpdateFromJSON(string jsonString)
        {
            JsonConvert.PopulateObject(jsonString, this);
            base.UpdateFromJSON(jsonString);
        }
    }
}
