/*
 * Contract for a view that reports which edit actions (copy, paste, delete, select all, find) are
 * enabled and that handles copy, paste and delete clicks as event handlers.
 */
using System;

namespace ObleNex.IQPhoenix.Controls
{
    public interface ICameraEdit
    {
        bool AllowCopy { get; }
        bool AllowPaste { get; }
        bool AllowDelete { get; }
        bool AllowSelectedAll { get; }
        bool AllowFind { get; }

        void OnCopyClick(object obj, EventArgs e);
        void OnPasteClick(object sender, EventArgs e);
        void OnDeleteClick(object sender, EventArgs e);
    }
}
