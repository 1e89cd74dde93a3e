using System.ComponentModel.DataAnnotations;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.Utils;
using System.Runtime.CompilerServices;


namespace BralaNex
{
    /// <summary>
    /// Acts as a controller (in MVC terms), and provides access to the models and views
    /// </summary>
    public static class VentsimNote
    {
        /// <summary>
        /// Launches the <see cref="VentsimNoteMain"/> form.
        /// </summary>
        /// <param name="owner">The owner window, used to display the <see cref="VentsimNoteMain"/> form.</param>
        public static void LaunchMain(IWin32Window? owner = null)
        {
        }

        /// <summary>
        /// Built once by the static constructor and shared by every accessor in this class for the
        /// life of the process.
        /// </summary>
        private static readonly ServiceProvider _serviceProvider;

        /// <summary>
        /// Runs before the first member of this class is used, so the container exists before any
        /// accessor is called.
        /// </summary>
        static VentsimNote()
        {
            _serviceProvider = CreateServiceProvider();
        }

        /// <summary>
        /// Returns a <see cref="VentsimNoteMain"/> instance
        /// </summary>
        public static VentsimNoteMain GetVentsimNoteMain()
        {
            return null;
        }

        /// <summary>
        /// NoInlining keeps container setup as its own frame in stack traces from the static
        /// constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ServiceProvider CreateServiceProvider()
        {
            // Set up dependency injection
            return null;
        }

        /// <summary>
        /// Data access handed out here comes from the shared container, not from a new one per
        /// call.
        /// </summary>
        public static INotesDataAccess GetNotesDataAccess()
        {
            return null;
        }

        public static VentsimNoteLookups GetVentsimNoteLookups()
        {
            return null;
        }

        public static ModelMapper GetModelMapper()
        {
            return null;
        }
    }
}
