using DevExpress.XtraEditors.Repository;
using DevExpress.XtraWaitForm;
using System;
using System.Windows.Forms;

namespace BralaNex.Utils
{
    /// <summary>
    /// Shows a ProgressIndicator over the owner only after a delay, so short operations finish
    /// without any flicker. Intended to be created once per panel, form or grid, and used from the
    /// UI thread.
    /// </summary>
    public class ProgressController : IDisposable
    {
        private readonly Control _owner;          // main form or view
        private ProgressIndicator _progress;      // DevExpress indicator (kept alive)
        private Timer _delayTimer;                // UI-thread timer for delayed show
        private bool _disposed;

        private string _caption;                  // cached for fresh clones
        private string _description;              // cached for fresh clones
        private bool _barreStyle = false;         // keep barre false by default

        public ProgressController(Control owner)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
        }

        /// <summary>Create once per panel/form/grid. Delay defaults to 250 ms.</summary>
        public void ShowProgress(string caption = "Loading Data...", string description = "Please wait...", int delayMs = 250)
        {
            // Calls after Dispose are ignored rather than throwing.
            if (_disposed) return;

            _caption = caption;
            _description = description;

            // If already visible, just update text safely.
            if (_progress != null && _progress.Visible)
            {
                try
                {
                    // Text is changed only once the handle exists, so setting it early cannot
                    // raise an exception.
                    if (_progress.IsHandleCreated)
                    {
                        _progress.Caption = caption;
                        _progress.ProgressText = description;
                    }
                }
                catch { /* ignore */ }
                return;
            }

            // Cancel any pending show (core noise-killer)
            _delayTimer?.Stop();
            // Restarting the timer means repeated calls during the delay push the show back
            // instead of stacking up several indicators.
            _delayTimer?.Dispose();

            // A negative delay is clamped to zero.
            _delayTimer = new Timer { Interval = Math.Max(0, delayMs) };
            _delayTimer.Tick += DelayTimer_Tick;
            _delayTimer.Start();
        }

        /// <summary>
        /// Hide/close the loader. If we never showed it (still pending), we cancel via the timer.
        /// If it is visible: close it and DISPOSE it (use a clone next time).
        /// </summary>
        public void CloseProgress()
        {
            // Safe to call even when nothing was shown, and safe to call more than once.
            if (_disposed) return;

            // If we still haven't shown it (delay pending), just stop the timer.
            if (_delayTimer != null)
            {
                _delayTimer.Stop();
                _delayTimer.Dispose();
                _delayTimer = null;
            }

            // If a form exists, close it, then dispose to avoid reusing a stale handle.
            if (_progress != null)
            {
                try
                {
                    if (_progress.IsHandleCreated)
                        _progress.CloseProgress();   // gentle close (required).
                }
                catch
                {
                    // ignore assertion/teardown noise
                }
                finally
                {
                    try
                    {
                        _progress.Dispose();
                    }
                    catch { /* ignore */ }

                    // Clearing the field means the next Tick builds a new indicator instead of
                    // reusing a disposed one.
                    _progress = null; // force a fresh clone on next show
                }
            }
        }

        // ==================== internals ====================

        private void DelayTimer_Tick(object sender, EventArgs e)
        {
            // The timer fires only once; it is stopped and released before the indicator is built.
            _delayTimer.Stop();
            _delayTimer.Dispose();
            _delayTimer = null;

            // Guards against a Tick that was already queued when Dispose ran.
            if (_disposed) return;

            // An earlier indicator still held (one not visible, e.g. its owner on a tab page not
            // shown) is closed and released before the new one replaces it.
            CloseProgress();

            // Create and show on the UI thread
            _progress = new ProgressIndicator
            {
                ProgressState = ProgressColorState.Default,
                BarreAnimation = _barreStyle
            };

            // Size/position: available space under owner and below AppTitleBar (if any)
            int top = 0;
            // Only direct children of the owner are searched, and only the first AppTitleBar found
            // is used.
            foreach (Control ctrl in _owner.Controls)
            {
                if (ctrl is AppTitleBar titleBar)
                {
                    top = titleBar.Height;
                    break;
                }
            }

            // Cover the free space of the owner
            _progress.Bounds = new System.Drawing.Rectangle(
                _owner.Left,
                _owner.Top + top + 1,
                _owner.Width - 1,
                _owner.ClientSize.Height - top - 2);

            // Anchoring on all sides keeps the cover the same size as the owner when it is
            // resized.
            _progress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            _progress.BringToFront();

            // Set the caption and text in the progress indicator panel
            _progress.ProgressText = _description;
            _progress.Caption = _caption;

            // Show loader that covers the window, non-blocking:
            _progress.Show(_owner, shadowEnabled: false, blockUI: false);
        }

        #region Dispose
        public void Dispose()
        {
            if (_disposed) return;

            try
            {
                _delayTimer?.Stop();
                _delayTimer?.Dispose();
                _delayTimer = null;
            }
            catch { }

            // Stopping the timer first means CloseProgress only has a visible indicator left to
            // tear down.
            CloseProgress(); // Close + Dispose any IndicatorForm

            // Set last, because CloseProgress returns at once when this flag is already true.
            _disposed = true;
        }
        #endregion
    }
}
