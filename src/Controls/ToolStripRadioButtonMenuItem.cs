using System;
using System.Windows.Forms;

namespace ObleNex.IQPhoenix.Controls
{
    /// <summary>
    /// A menu item that acts as a radio item: checking it unchecks the other radio items in the
    /// same drop-down.
    /// </summary>
    public class ToolStripRadioButtonMenuItem : ToolStripMenuItem
    {
        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);

            if (Checked && Owner != null)
            {
                foreach (ToolStripItem item in Owner.Items)
                {
                    ToolStripRadioButtonMenuItem radioItem = item as ToolStripRadioButtonMenuItem;
                    if (radioItem != null && !object.ReferenceEquals(radioItem, this))
                    {
                        radioItem.Checked = false;
                    }
                }
            }
        }

        /// <summary>
        /// A click on a checked radio item keeps it checked, so one item of the set stays chosen.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            if (CheckOnClick && Checked)
            {
                CheckOnClick = false;
                base.OnClick(e);
                CheckOnClick = true;
                return;
            }
            base.OnClick(e);
        }
    }
}
