using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BralaNex.Utils
{
    // --- map manifest entity classes --- //
    [JsonObject]
    [Serializable]
    public class LevelPlanManifest
    {
        [JsonProperty]
        public List<LevelPlanEntry> Levels { get; set; } = new List<LevelPlanEntry>();
    }

    [JsonObject]
    [Serializable]
    public class LevelPlanEntry
    {
        [JsonProperty]
        public Guid LevelId { get; set; }

        [JsonProperty]
        public Guid LevelPlanId { get; set; }

        /// <summary>
        /// A file name for the level's plan PDF.
        /// </summary>
        [JsonProperty]
        public string PdfPath { get; set; } //all.pdfs map of LevelPlanID_LevelID-timestamp.pdf

        /// <summary> Level Plan image date for both API download + offline additions.</summary>
        [JsonProperty]
        public DateTime Date { get; set; }
    }
    // --- END map manifest entity classes --- //

}
