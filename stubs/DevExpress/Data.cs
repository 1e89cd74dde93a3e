// Stand-in for DevExpress built on WinForms: DevExpress.Data event arguments.
using System.ComponentModel;

namespace DevExpress.Data
{
    /// <summary>Raised before a grid row is deleted; setting Cancel keeps the row.</summary>
    public class RowDeletingEventArgs : CancelEventArgs
    {
        public RowDeletingEventArgs(int rowHandle, object row)
        {
            RowHandle = rowHandle;
            Row = row;
        }

        public int RowHandle { get; }
        public object Row { get; }
    }

    public delegate void RowDeletingEventHandler(object sender, RowDeletingEventArgs e);
}
