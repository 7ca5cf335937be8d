using System;
using System.Windows.Input;

namespace MelsaRa.Shared.LibUI.WinSys
{
    /// <summary>
    /// Shows the wait cursor until disposed, then the cursor that was set before.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor PreviousCursor;

        public WaitCursor()
        {
            PreviousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = PreviousCursor;
        }
    }
}
