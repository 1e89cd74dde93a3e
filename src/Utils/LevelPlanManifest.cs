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
        /// <summary>
        /// The cached plan of each level, keyed by the level's id.
        /// </summary>
        [JsonProperty]
        public Dictionary<Guid, LevelPlanEntry> Entries { get; set; } = new Dictionary<Guid, LevelPlanEntry>();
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
        /// The file name of the level's plan PDF, named by the plan's date (yyyy-MM-dd.pdf).
        /// </summary>
        [JsonProperty]
        public string PdfFileName { get; set; }

        /// <summary>
        /// The full path of the cached PDF.
        /// </summary>
        [JsonProperty]
        public string PdfFilePath { get; set; }

        /// <summary> Level Plan image date for both API download + offline additions.</summary>
        [JsonProperty]
        public DateTime Date { get; set; }

        /// <summary> When the file was written to the cache (UTC).</summary>
        [JsonProperty]
        public DateTime CachedAt { get; set; }
    }
    // --- END map manifest entity classes --- //

}
