using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BralaNex;
using BralaNex.Utils;

namespace Host
{
    /// <summary>
    /// Example host: does the host program's part and no more.
    ///   Host.exe [--api URL]            launches the module (VentsimNote.LaunchMain)
    ///   Host.exe [--api URL] FormName   opens that form as the host's menu does, after signing in
    ///   Host.exe map                    maps stations' readings onto a small airway model
    ///   Host.exe offline|online [...] switches the module offline, or back online (syncing)
    ///   Host.exe records [file.xlsx]    runs the record import calls on a file made from the record template
    /// --api sets the API address in the module's settings first.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            // The host takes the mines and levels pushed from EditMines/EditLevels
            NoteCallbacks.MinesPushed = mines => Console.WriteLine("Host received mines: " + string.Join(", ", mines.Select(m => m.Name)));
            NoteCallbacks.LevelsPushed = levels => Console.WriteLine("Host received levels: " + string.Join(", ", levels.Select(l => $"{l.Name} ({l.LowerElevation}..{l.UpperElevation})")));
            var rest = args.ToList();
            if (rest.Count >= 2 && rest[0] == "--api")
            {
                VentsimNote.GetNotesDataAccess().SetUrl(rest[1]);
                rest.RemoveRange(0, 2);
            }
            if (rest.Count > 0 && rest[0] == "map")
            {
                MapExample.Run(rest.ToArray());
                return 0;
            }
            if (rest.Count > 0 && rest[0] == "records")
            {
                RecordImportExample.Run(rest.ToArray());
                return 0;
            }
            if (rest.Count > 0 && (rest[0] == "offline" || rest[0] == "online"))
            {
                // The host's menu switches the module to work offline, or back online sending what
                // was changed offline; the rest of the arguments then go on as usual.
                if (!SignIn())
                    return 0;
                var dataAccess = VentsimNote.GetNotesDataAccess();
                if (rest[0] == "offline")
                    dataAccess.ShowErrorsToUser(Task.Run(() => dataAccess.GoOfflineMode()).GetAwaiter().GetResult());
                else if (dataAccess.UserConfirmSwapToOnline())
                    dataAccess.ShowErrorsToUser(Task.Run(() => dataAccess.GoOnlineMode()).GetAwaiter().GetResult());
                Console.WriteLine(dataAccess.OnlineMode ? "Working online" : "Working offline");
                rest.RemoveAt(0);
            }

            if (rest.Count == 0)
            {
                VentsimNote.LaunchMain();
                var main = Application.OpenForms.OfType<VentsimNoteMain>().FirstOrDefault();
                if (main != null)
                    Application.Run(main);
                return 0;
            }

            var formType = typeof(VentsimNote).Assembly.GetTypes()
                .FirstOrDefault(t => t.Name == rest[0] && typeof(Form).IsAssignableFrom(t));
            if (formType == null)
            {
                Console.Error.WriteLine($"No form named {rest[0]} in the module.");
                return 1;
            }
            if (!SignIn())
                return 0;
            if (formType == typeof(LicenseActivation))
            {
                // The host opens the licence dialog through the data access, with the licence it holds.
                VentsimNote.GetNotesDataAccess().PromptForActivation();
                return 0;
            }
            // The recovery windows take the data access alone.
            var form = (Form)(formType.GetConstructor(new[] { typeof(BralaNex.DataAccess.INotesDataAccess) }) != null
                ? Activator.CreateInstance(formType, VentsimNote.GetNotesDataAccess())
                : Activator.CreateInstance(formType, VentsimNote.GetNotesDataAccess(), VentsimNote.GetVentsimNoteLookups()));
            if (form is LinkStation link)
            {
                // The host links the station the dialog returns.
                if (link.ShowDialog() == DialogResult.OK)
                    Console.WriteLine($"Linked station: {link.SelectedStation?.Id} {link.SelectedStation?.StationName}");
                return 0;
            }
            Application.Run(form);
            return 0;
        }

        /// <summary>
        /// The sign-in LaunchMain does: the data access is initialised, and the sign-in window is
        /// shown until someone is signed in or it is closed.
        /// </summary>
        private static bool SignIn()
        {
            var dataAccess = VentsimNote.GetNotesDataAccess();
            Task.Run(() => dataAccess.Initialize()).GetAwaiter().GetResult();
            while (!dataAccess.IsLoggedIn)
            {
                using (var login = new NoteLogin(dataAccess))
                {
                    if (login.ShowDialog() != DialogResult.OK)
                        return false;
                }
            }
            return true;
        }
    }
}
