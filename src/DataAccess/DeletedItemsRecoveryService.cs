/*
 * Builds grid-ready lists of deleted records and deleted stations, and restores the rows a user
 * has ticked. Each Get method loads the deleted items for a look-back window plus lookup tables,
 * then turns foreign-key ids into display names; an id with no match shows as null. The two
 * Recover methods turn each ticked row into a restore call. The shared RecoverAsync then runs
 * those calls one by one and tallies the outcome.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using BralaNex.Model;

namespace BralaNex.DataAccess
{
    public class DeletedItemsRecoveryService
    {
        private readonly INotesDataAccess _dataAccess;

        public DeletedItemsRecoveryService(INotesDataAccess dataAccess)
        {
            _dataAccess = dataAccess;
        }

        /// <summary>
        /// The default look-back is 90 days. The same window is used for the deleted records and
        /// for the deleted stations that feed the station-name lookup.
        /// </summary>
        public async Task<BindingList<DeletedRecordRecoveryRow>> GetDeletedRecordsAsync(int deletedDaysBack = 90)
        {
            var records = await _dataAccess.GetDeletedRecords(deletedDaysBack);
            // ToDictionary throws on a duplicate id, so a repeated reason, user, mine, group or
            // level id fails the whole load.
            var reasons = (await _dataAccess.GetAllReasons()).ToDictionary(r => r.Id, r => r.Name);
            // A record may point at a station that is itself deleted, so active and deleted
            // stations are merged. If an id appears in both, GroupBy keeps the first one, which is
            // the active station because it is concatenated first.
            var stations = (await _dataAccess.GetAllStations()).Concat(await _dataAccess.GetDeletedStations(deletedDaysBack))
                .GroupBy(s => s.Id).ToDictionary(g => g.Key, g => g.First().StationName);
            var users = (await _dataAccess.GetAllUsers()).ToDictionary(u => u.Id, u => u.Name);
            return new BindingList<DeletedRecordRecoveryRow>(records.Select(r => new DeletedRecordRecoveryRow
            {
                RecordId = r.Id,
                ReasonForReading = r.ReasonId is int reasonId && reasons.TryGetValue(reasonId, out var reason) ? reason : null,
                Station = stations.TryGetValue(r.StationId, out var station) ? station : null,
                RecordDate = r.RecordDate,
                RecordedBy = users.TryGetValue(r.RecordedById, out var user) ? user : null,
                Comment = r.Comments,
                DataInputs = r.SelectedRecordTypes?.Count ?? 0,
                DeletedDate = r.UpdatedAt,
                Source = r
            }).ToList());
        }

        public async Task<BindingList<DeletedStationRecoveryRow>> GetDeletedStationsAsync(int deletedDaysBack = 90)
        {
            var stations = await _dataAccess.GetDeletedStations(deletedDaysBack);
            var mines = (await _dataAccess.GetAllMines()).ToDictionary(m => m.Id, m => m.Name);
            var groups = (await _dataAccess.GetAllGroups()).ToDictionary(g => g.Id, g => g.Name);
            var levels = (await _dataAccess.GetAllLevels()).ToDictionary(l => l.Id, l => l.Name);
            var users = (await _dataAccess.GetAllUsers()).ToDictionary(u => u.Id, u => u.Name);
            return new BindingList<DeletedStationRecoveryRow>(stations.Select(s => new DeletedStationRecoveryRow
            {
                StationId = s.Id,
                StationName = s.StationName,
                Mine = mines.TryGetValue(s.MineId, out var mine) ? mine : null,
                Group = groups.TryGetValue(s.GroupId, out var group) ? group : null,
                Level = levels.TryGetValue(s.LevelId, out var level) ? level : null,
                Description = s.Description,
                Area = s.Area == null ? null : $"{s.Area} {s.AreaUnit}",
                RecordedBy = users.TryGetValue(s.RecordedById, out var user) ? user : null,
                DeletedDate = s.UpdatedAt,
                Source = s
            }).ToList());
        }

        public async Task<DeletedItemsRecoveryResult> RecoverRecordsAsync(BindingList<DeletedRecordRecoveryRow> recoveryData)
        {
            // The Where/Select query is lazy. Rows are filtered and their Recover flags read while
            // RecoverAsync iterates, not when this line runs.
            return await RecoverAsync(recoveryData.Where(r => r.Recover).Select(r => (Func<Task>)(() => _dataAccess.RecoverRecordAsync(r.RecordId))));
        }

        public async Task<DeletedItemsRecoveryResult> RecoverStationsAsync(BindingList<DeletedStationRecoveryRow> recoveryData)
        {
            return await RecoverAsync(recoveryData.Where(s => s.Recover).Select(s => (Func<Task>)(() => _dataAccess.RecoverStationAsync(s.StationId))));
        }

        /// <summary>
        /// Runs each restore in turn; one that fails is counted and the others still run.
        /// </summary>
        private static async Task<DeletedItemsRecoveryResult> RecoverAsync(System.Collections.Generic.IEnumerable<Func<Task>> restores)
        {
            var result = new DeletedItemsRecoveryResult();
            foreach (var restore in restores)
            {
                // SelectedCount is raised before the attempt, so it always equals
                // RecoveredRecordCount plus FailedCount.
                result.SelectedCount++;
                try
                {
                    await restore();
                    result.RecoveredRecordCount++;
                }
                catch (Exception)
                {
                    // The exception is discarded; only the count shows that a restore failed.
                    result.FailedCount++;
                }
            }
            return result;
        }
    }
}
