/*
 * Holds one level plan as a row of the LevelPlans table, fills itself from a camelCase JSON
 * object, and turns itself into multipart form content for uploading. The PDF bytes are kept out
 * of the table, and the upload carries only the level, date, comment and active flag.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Net.Http;
using BralaNex.DataAccess;
using BralaNex.Model;

namespace BralaNex
{
    [Serializable, Table("LevelPlans")]
    public class LevelPlanDataModel : TrackChangeProperties, ICustomHttpContent
    {
        /// <summary>
        /// Ignore keeps these bytes out of the SQLite table, so they live only on the object in
        /// memory.
        /// </summary>
        [Ignore]
        [GridHidden]
        public byte[] LevelPlanPdfBytes { get; set; }

        [PrimaryKey, GridHidden]
        public Guid Id { get; set; }

        [GridHidden]
        public Guid LevelId { get; set; }

        [GridHidden]
        public string PlanUrl { get; set; }

        [GridColumnWidth(80), GridCentre]
        public DateTime Date { get; set; }

        public string Comment { get; set; }

        [GridColumnWidth(80), GridCentre]
        public bool IsActive { get; set; }

        /// <summary>
        /// The plan's GeoJSON feature as UTF-8 bytes, as the server holds it; Create Shapes turns it
        /// into polygons.
        /// </summary>
        [GridHidden]
        public byte[] LevelPlanGeoJson { get; set; }

        [GridHidden]
        public Guid WorkspaceId { get; set; }

        public override string ToString()
        {
            return IdString;
        }

        public override void SetIdIfNeeded()
        {
            if (Id == Guid.Empty)
                Id = Guid.NewGuid();
        }

        public override void UpdateFromJSON(string jsonString)
        {
            dynamic dynamicObject = JsonConvert.DeserializeObject(jsonString);

            Guid id;
            if (Guid.TryParse(dynamicObject.id.ToString(), out id))
            {
                this.Id = id;
            }

            this.Comment = dynamicObject.comment.ToString();
            // LevelId, Date, IsActive and WorkspaceId keep their current values when the key is
            // missing or null, or for the GUIDs when the text does not parse; PlanUrl, by
            // contrast, becomes null when absent.
            this.LevelId = Guid.TryParse((string)dynamicObject.levelId, out Guid levelId) ? levelId : this.LevelId;
            this.Date = (DateTime?)dynamicObject.date ?? this.Date;
            this.IsActive = (bool?)dynamicObject.isActive ?? this.IsActive;
            this.PlanUrl = (string)dynamicObject.planUrl;
            this.WorkspaceId = Guid.TryParse((string)dynamicObject.workspaceId, out Guid workspaceId) ? workspaceId : this.WorkspaceId;
            // A GeoJSON string is stored as its UTF-8 bytes; a missing or null key clears the
            // field to null.
            this.LevelPlanGeoJson = (string)dynamicObject.levelPlanGeoJson is string geoJson ? System.Text.Encoding.UTF8.GetBytes(geoJson) : null;
        }

        public override string IdString { get { return Id.ToString(); } }

        public HttpContent ToHttpContent()
        {
            // Date and IsActive are written as text in the current culture's format, and a null
            // comment is sent as an empty field; Id, PlanUrl, WorkspaceId and both byte arrays are
            // not sent.
            var planContent = new MultipartFormDataContent
            {
                    { new StringContent(this.LevelId.ToString()),"LevelId" },
                    { new StringContent(this.Date.ToString()),"Date" },
                    { new StringContent(this.Comment ?? string.Empty),"Comment" },
                    { new StringContent(this.IsActive.ToString()),"IsActive" },
                };

            return planContent;
        }
    }
}
