using System.ComponentModel.DataAnnotations;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.Utils;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;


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
            var dataAccess = GetNotesDataAccess();
            // Initialize loads the settings, opens the local file and restores a saved session.
            Task.Run(() => dataAccess.Initialize()).GetAwaiter().GetResult();

            // After registering, the user is asked to sign in with the new account.
            while (!dataAccess.IsLoggedIn)
            {
                using (var login = new NoteLogin(dataAccess))
                {
                    if (login.ShowDialog(owner) != DialogResult.OK)
                        return;
                }
            }

            GetVentsimNoteMain().Show(owner);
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
            return _serviceProvider.GetRequiredService<VentsimNoteMain>();
        }

        /// <summary>
        /// NoInlining keeps container setup as its own frame in stack traces from the static
        /// constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ServiceProvider CreateServiceProvider()
        {
            // Set up dependency injection
            var services = new ServiceCollection();
            services.AddSingleton<INotesDataAccess>(_ => new NotesDataAccess());
            services.AddSingleton<VentsimNoteLookups>();
            services.AddSingleton<ModelMapper>();
            // A window is disposed when it closes, so each request gets a new one.
            services.AddTransient<VentsimNoteMain>();
            return services.BuildServiceProvider();
        }

        /// <summary>
        /// Data access handed out here comes from the shared container, not from a new one per
        /// call.
        /// </summary>
        public static INotesDataAccess GetNotesDataAccess()
        {
            return _serviceProvider.GetRequiredService<INotesDataAccess>();
        }

        public static VentsimNoteLookups GetVentsimNoteLookups()
        {
            return _serviceProvider.GetRequiredService<VentsimNoteLookups>();
        }

        public static ModelMapper GetModelMapper()
        {
            return _serviceProvider.GetRequiredService<ModelMapper>();
        }
    }
}
