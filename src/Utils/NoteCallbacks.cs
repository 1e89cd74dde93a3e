using System;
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
    }
}
