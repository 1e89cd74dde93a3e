using System.ComponentModel;
using System.Threading.Tasks;
using BralaNex.Model;

namespace BralaNex.DataAccess
{
    /// <summary>
    /// Lists recently deleted records and stations and restores the ones the user ticks, working
    /// through the notes data access layer.
    /// </summary>
    public class DeletedItemsRecoveryService
    {
        private readonly INotesDataAccess _dataAccess;

        public DeletedItemsRecoveryService(INotesDataAccess dataAccess)
        {
            _dataAccess = dataAccess;
        }

        /// <summary>
        /// deletedDaysBack limits the list to items deleted within that many days, and is 90 when
        /// omitted.
        /// </summary>
        public async Task<BindingList<DeletedRecordRecoveryRow>> GetDeletedRecordsAsync(int deletedDaysBack = 90)
        {
            return default;
        }

        public async Task<BindingList<DeletedStationRecoveryRow>> GetDeletedStationsAsync(int deletedDaysBack = 90)
        {
            return default;
        }

        /// <summary>
        /// Takes the same bound list the grid shows, so the Recover ticks set by the user travel
        /// with it.
        /// </summary>
        public async Task<DeletedItemsRecoveryResult> RecoverRecordsAsync(BindingList<DeletedRecordRecoveryRow> recoveryData)
        {
            return default;
        }

        public async Task<DeletedItemsRecoveryResult> RecoverStationsAsync(BindingList<DeletedStationRecoveryRow> recoveryData)
        {
            return default;
        }
    }
}
