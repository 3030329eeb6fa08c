/*
 * A list-view column header that hides by shrinking its width to zero and shows again at the
 * remembered VisibleWidth.
 */
using System.Windows.Forms;

namespace ObleNex.IQPhoenix.Controls
{
    class ColumnHeaderCameraProperties : ColumnHeader
    {
        private int visibleWidth;

        // Indicates the width of the column when visible.
        public int VisibleWidth
        {
            get
            {
                return visibleWidth;
            }
            set
            {
                visibleWidth = value;
            }
        }

        // Indicates whether the column is visible or not.
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
                if (!visible)
                {
                    Width = 0;
                }
                else
                {
                    // With VisibleWidth still 0, showing the column keeps the current width, so a
                    // column hidden earlier stays at width 0.
                    if (visibleWidth != 0)
                    {
                        Width = visibleWidth;
                    }
                }
            }
        }

        /// <summary>
        /// Columns start visible; hiding does not record the old width, so VisibleWidth must be set
        /// beforehand for it to come back.
        /// </summary>
        private bool visible = true;
    }
}
