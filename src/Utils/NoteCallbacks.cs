using System;
using System.Collections.Generic;
using BralaNex.Model;
using System.Windows.Forms;

namespace BralaNex.Utils
{
    /// <summary>
    /// Provides callbacks to get the current model state.
    /// </summary>
    public static class NoteCallbacks
    {
        /// <summary>
        /// Returns the current mine model JSON.
        /// </summary>
        public static Func<string>? GetCurrentMineModelJson;

        /// <summary>
        /// Receive the mines and levels that EditMines and EditLevels hand over with their push button
        /// to the host; null while the host takes none.
        /// </summary>
        public static Action<List<MineDataModel>>? MinesPushed;

        public static Action<List<LevelDataModel>>? LevelsPushed;
    }
}
