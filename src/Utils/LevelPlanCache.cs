using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace BralaNex.Utils
{
    /// <summary>
    /// Manages offline caching of level plan PDF files.
    /// Files are stored under the cache root in a "LevelPlans\" folder, one sub-folder per level,
    /// named by the level plan's date in yyyy-MM-dd format (e.g. "2026-02-12.pdf").
    /// A manifest.json file tracks metadata for the most recent plan per level
    /// so the UI can grey out rows that have changed since the last cache.
    /// </summary>
    public static class LevelPlanCache
    {
        // ------------------------------------------------------------------ //
        //  Paths
        // ------------------------------------------------------------------ //

        public static readonly string CacheDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Northbeam", "Ventsim Scheme", "cache", "LevelPlans");

        /// <summary>
        /// The manifest sits in the same folder as the cached PDFs, so both are created by the same
        /// Directory.CreateDirectory call.
        /// </summary>
        private static readonly string ManifestPath = Path.Combine(CacheDir, "manifest.json");

        // ------------------------------------------------------------------ //
        //  Manifest helpers
        // ------------------------------------------------------------------ //

        public static async Task<LevelPlanManifest> LoadManifestAsync()
        {
            // A missing, unreadable or unparsable manifest always yields an empty manifest, so
            // callers treat every level as uncached rather than failing.
            return await Task.Run(() =>
            {
                try
                {
                    if (!File.Exists(ManifestPath))
                        return new LevelPlanManifest();

                    string json = File.ReadAllText(ManifestPath);
                    // DeserializeObject returns null for JSON text such as "null", hence the
                    // fallback to an empty manifest.
                    return JsonConvert.DeserializeObject<LevelPlanManifest>(json) ?? new LevelPlanManifest();
                }
                catch
                {
                    return new LevelPlanManifest();
                }
            });
        }

        /// <summary>
        /// Failures are only written to debug output; a lost save means the next load sees the
        /// older manifest and refetches.
        /// </summary>
        public static async Task SaveManifestAsync(LevelPlanManifest manifest)
        {
            try
            {
                Directory.CreateDirectory(CacheDir);
                string json = JsonConvert.SerializeObject(manifest, Formatting.Indented);
                await Task.Run(() => File.WriteAllText(ManifestPath, json));
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"LevelPlanCache.SaveManifestAsync ERROR: {ex.Message}");
            }
        }

        // ------------------------------------------------------------------ //
        //  Core: get or update a cached PDF
        // ------------------------------------------------------------------ //

        /// <summary>
        /// Returns the local file bytes for the given level plan.
        ///
        /// Flow:
        ///   1. If the manifest says this levelId is already cached for exactly this
        ///      levelPlanId **and** the cached file exists on disk → read from disk.
        ///   2. Otherwise → call fetchPdfFromApi() to download bytes, delete the
        ///      level's outdated file, save the new file as
        ///      yyyy-MM-dd.pdf using the plan's date, update the manifest, then
        ///      return the bytes.
        /// </summary>
        /// <param name="levelId">The level's internal Id (used as the manifest key).</param>
        /// <param name="levelPlanId">The level plan's Id (used to detect a newer version).</param>
        /// <param name="pdfFileName">
        ///   The date-named PDF file name to cache, e.g. "2026-02-12.pdf".
        /// </param>
        /// <param name="planDate">
        ///   The plan's date stored on the LevelPlanDataModel (used to build the file name).
        /// </param>
        /// <param name="fetchPdfFromApi">
        ///   Async delegate that returns the raw PDF bytes (called only on a cache miss).
        /// </param>
        /// <returns>The PDF bytes for the plan</returns>
        public static async Task<byte[]> GetOrUpdateLevelPlanPdfAsync(
            Guid levelId,
            Guid levelPlanId,
            string pdfFileName,
            DateTime planDate,
            Func<Task<byte[]>> fetchPdfFromApi)
        {
            // The directory must exist before any PDF or manifest write in the steps below.
            Directory.CreateDirectory(CacheDir);

            LevelPlanManifest manifest = await LoadManifestAsync();
            string? newPdfPath = null;
            byte[]? pdfBytes = null;

            // ---- 1. Cache hit: levelId in manifest with matching planId AND file exists ----
            if (manifest.Entries.TryGetValue(levelId, out LevelPlanEntry? entry) && 
                (entry.LevelPlanId == levelPlanId && File.Exists(entry.PdfFilePath)))
            {
                // A read failure here does not return; execution falls through to the fetch path
                // with entry still set, so its old file can be deleted or served as a stale
                // fallback.
                try
                {
                    newPdfPath = entry.PdfFilePath;
                    return await Task.Run(() => File.ReadAllBytes(newPdfPath));
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"LevelPlanCache: cache read failed for {levelId} – {ex.Message}. Refetching…");
                    // File might be corrupt or deleted – fall through to refetch
                }
            }

            // ---- 2. Cache miss: fetch from API ----
            try
            {
                pdfBytes = await fetchPdfFromApi();
                // An empty or null download returns an empty array without touching the cache, so
                // the previous file and manifest entry stay in place.
                if (pdfBytes == null || pdfBytes.Length == 0)
                    return Array.Empty<byte>();

                // ---- 3. Delete only the outdated file of this level, unless another level still uses it ----
                if (entry is not null && !string.IsNullOrEmpty(entry.PdfFilePath) &&
                    !manifest.Entries.Values.Any(e => e != entry && e.PdfFilePath == entry.PdfFilePath))
                {
                    // Files are named only by plan date, so two levels with plans on the same day
                    // shared one path before each level had its own folder; the check above keeps a
                    // file another level still points at.
                    try { File.Delete(entry.PdfFilePath); }
                    catch (Exception ex) { Debug.WriteLine($"Warning, couldn't delete old cached pdf '{entry.PdfFilePath}': {ex.Message}"); }
                }

                // ---- 4. Write new file using the plan's date ----
                string newFileName = $"{planDate:yyyy-MM-dd}.pdf";
                // Writing after the delete matters when the old and new plans share a date: the
                // same path is removed and then rewritten with the new bytes.
                newPdfPath = Path.Combine(CacheDir, levelId.ToString(), newFileName);
                Directory.CreateDirectory(Path.GetDirectoryName(newPdfPath));
                await Task.Run(() => File.WriteAllBytes(newPdfPath, pdfBytes));

                // ---- 5. Update manifest ----
                manifest.Entries[levelId] = new LevelPlanEntry
                {
                    LevelId = levelId,
                    LevelPlanId = levelPlanId,
                    Date = planDate,
                    PdfFileName = newFileName,
                    PdfFilePath = newPdfPath,
                    CachedAt = DateTime.UtcNow
                };
                // The manifest is saved only after the new file is written, so an entry never
                // points at a file whose write failed.
                await SaveManifestAsync(manifest);

                Debug.WriteLine($"LevelPlanCache: Cached {newFileName} for level {levelId} (planId {levelPlanId})");
                return pdfBytes;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"LevelPlanCache.GetOrUpdateLevelPlanPdfAsync ERROR: {ex.Message}");
                // ---- 6. Fallback: serve stale cache if any file exists ----
                try
                {
                    // entry is null when the level had no manifest record, and then there is
                    // nothing stale to serve.
                    if (entry is not null)
                    {
                        string staleFilePath = entry.PdfFilePath;
                        if (File.Exists(staleFilePath))
                        {
                            return await Task.Run(() => File.ReadAllBytes(staleFilePath));
                        }
                    }
                }
                catch { /* ignore fallback errors */ }
                // An empty array is the single failure signal to callers; no exception escapes
                // this method.
                return Array.Empty<byte>();
            }
        }

        /// <summary>
        /// Returns string.Empty when no cached PDF has exactly this name; the comparison is
        /// case-sensitive.
        /// </summary>
        public static string GetPdfFilePath(string pdfFileName)
        {
            Directory.CreateDirectory(CacheDir);
            string[] pdfFilePaths = Directory.GetFiles(CacheDir, "*.pdf");
            foreach (string fp in pdfFilePaths)
            {
                if (Path.GetFileName(fp) == pdfFileName)
                    return fp;
            }
            
            return string.Empty;
        }
    }
}
