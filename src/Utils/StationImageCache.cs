using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace BralaNex.Utils
{
    // --- image manifest entity classes --- //
    [JsonObject]
    [Serializable]
    public class StationImageManifest
    {
        /// <summary>
        /// An empty list rather than null, so a new manifest can be searched and added to at once.
        /// </summary>
        [JsonProperty]
        public List<StationImageEntry> Stations { get; set; } = new List<StationImageEntry>();
    }

    [JsonObject]
    [Serializable]
    public class StationImageEntry
    {
        [JsonProperty]
        public int StationId { get; set; }

        /// <summary>
        /// Holds a file name relative to CacheDir, not a full path.
        /// </summary>
        [JsonProperty]
        public string ImagePath { get; set; } // _250001_0000001234.jpg _<ptWeb_ID>_<pmPicture_ID>.jpg

        /// <summary>Station Picture image date for both API download + offline additions.</summary>
        [JsonProperty]
        public DateTime ImageDate { get; set; }

        /// <summary>True if added offline (no API data).</summary>
        [JsonProperty]
        public bool OfflineAdded { get; set; } = true;
    }
    // --- END image manifest entity classes --- //

    public static class StationImageCache
    {
        /// <summary>
        /// Shared machine-wide under CommonApplicationData, so every Windows user on the PC reads
        /// the same cache.
        /// </summary>
        public static readonly string CacheDir =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                         "BralaNex", "Cache", "StationImages");

        private static readonly string ManifestPath = Path.Combine(CacheDir, "StationImages.json");

        /// <summary>
        /// Load the image manifest from the JSON file.
        /// If it is missing or corrupt, return an empty manifest.
        /// </summary>
        public static async Task<StationImageManifest> LoadManifestAsync()
        {
            // A read error, bad JSON or a null Stations list all give an empty manifest, so
            // callers never receive null.
            return await Task.Run(() =>
            {
                // Attempt the read.
                if (File.Exists(ManifestPath))
                {
                    try
                    {
                        string json = File.ReadAllText(ManifestPath);
                        StationImageManifest manifest = JsonConvert.DeserializeObject<StationImageManifest>(json);
                        if (manifest != null && manifest.Stations != null)
                        {
                            return manifest;
                        }
                    }
                    catch
                    {
                    }
                }

                // If here the read failed, use a blank structure
                return new StationImageManifest();
            });
        }

        /// <summary>
        /// The whole file is rewritten on every save. Concurrent load-modify-save calls can
        /// overwrite one another.
        /// </summary>
        public static async Task SaveManifestAsync(StationImageManifest manifest)
        {
            Directory.CreateDirectory(CacheDir);
            string json = JsonConvert.SerializeObject(manifest, Formatting.Indented);
            await Task.Run(() => File.WriteAllText(ManifestPath, json));
        }

        public static string GetImageFilePath(string imageFileName)
        {
            // Returns null for blank names, and callers pass this on to File.Exists and
            // WriteAllBytes.
            if (string.IsNullOrWhiteSpace(imageFileName)) return null;
            return Path.Combine(CacheDir, imageFileName);
        }

        /// <summary>
        /// The file is reused when the manifest entry matches by name (case-insensitive) and either
        /// offlineAdded is set or the calendar days match. For example, 2024-05-01 08:00 and
        /// 2024-05-01 17:00 count as equal. Otherwise the photo is downloaded again.
        /// </summary>
        public static async Task<Image> GetOrUpdateStationImageAsync(
            int stationId,
            string imageFileName,
            DateTime imageDate,
            bool offlineAdded,
            Func<Task<byte[]>> fetchImageFromApi)
        {
            string imagePath = GetImageFilePath(imageFileName);

            // Try to read the manifest
            var manifest = await LoadManifestAsync();

            // Manifest says we already have this image (and it's offline-added or date matches)
            var e = manifest.Stations.FirstOrDefault(x => x.StationId == stationId);
            // Only the first entry for a station is checked, so each station is expected to have
            // one photo.
            if (e != null && string.Equals(e.ImagePath, imageFileName, StringComparison.OrdinalIgnoreCase)
                && (offlineAdded || e.ImageDate.Date == imageDate.Date))
            {
                if (File.Exists(imagePath))
                {
                    try
                    {
                        // Return existing file if possible
                        byte[] cachedBytes = await Task.Run(() => File.ReadAllBytes(imagePath));
                        // The MemoryStream is deliberately left open, because GDI+ needs the
                        // stream to stay alive for as long as the Image exists.
                        return System.Drawing.Image.FromStream(new MemoryStream(cachedBytes)); // caller owns Image
                    }
                    catch
                    {
                        // If here the file could not be read, remove it from manifest
                        manifest.Stations.Remove(e);
                        // Clearing e makes the code below add a new entry instead of updating the
                        // one just removed.
                        e = null;
                        await SaveManifestAsync(manifest);
                    }
                }
            }

            // We need to fetch from API because manifest is missing or date differs (offlineAdded is false)
            if (fetchImageFromApi == null)
                return null;

            // Get the byte data of the photo
            byte[] imageBytes = await fetchImageFromApi();
            // A failed or empty download leaves both the file and the manifest unchanged.
            if (imageBytes == null || imageBytes.Length == 0)
                return null;

            // Save the downloaded image
            Directory.CreateDirectory(CacheDir);
            // The file is written before the manifest, so an entry never points to a file that
            // failed to save.
            await Task.Run(() => File.WriteAllBytes(imagePath, imageBytes));

            // Update manifest to match the data base information on the version of this picture on server
            if (e == null)
            {
                // This station has no entry, so add it to the manifest
                manifest.Stations.Add(new StationImageEntry()
                {
                    StationId = stationId,
                    ImagePath = imageFileName,
                    ImageDate = imageDate,
                    OfflineAdded = false,
                });
            }
            else
            {
                // Replace the old manifest entry values with the new ones
                e.ImagePath = imageFileName;
                // The stored date comes from the server exactly, including its time of day, even
                // though the comparison above uses only the day.
                e.ImageDate = imageDate;
                e.OfflineAdded = false;
            }
            await SaveManifestAsync(manifest); // save changes into the manifest file

            // If now here the image was able to download and was updated in image directory and in manifest
            // Return the Image back to the caller
            return System.Drawing.Image.FromStream(new MemoryStream(imageBytes)); // caller owns Image
        }

        /// <summary>
        /// Adds an Image record to the manifest without an API call
        /// </summary>
        public static async Task AddOfflineStationImageAsync(int stationId, DateTime imageDate, byte[] imageBytes, string fileName)
        {
            // A failure to write the photo or the manifest reaches the caller, so the photo is not
            // taken as stored.
            {
                Directory.CreateDirectory(CacheDir);

                string destPath = Path.Combine(CacheDir, fileName);
                await Task.Run(() => File.WriteAllBytes(destPath, imageBytes));

                var manifest = await LoadManifestAsync();
                if (manifest == null) return;

                var idx = manifest.Stations.FindIndex(x => x.StationId == stationId);
                // Replaces whatever entry the station already had, so an offline photo takes
                // priority over the downloaded one.
                var entry = idx >= 0 ? manifest.Stations[idx] : new StationImageEntry { StationId = stationId, OfflineAdded = true };

                entry.ImagePath = fileName;
                entry.ImageDate = imageDate;
                entry.OfflineAdded = true;

                if (idx >= 0) manifest.Stations[idx] = entry; else manifest.Stations.Add(entry);
                await SaveManifestAsync(manifest);
            }
        }
    }
}
