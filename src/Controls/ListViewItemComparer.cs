/*
 * Orders camera list-view items by one column for manual sorting. Compare first deals with items
 * lacking an associated camera: they sort before items that have one (after when reverse is set),
 * and two such items compare by their text ignoring case. For two items with cameras, the IP
 * column compares addresses octet by octet, the up-time column compares total seconds, and every
 * other column uses String.Compare on the subitem text. For IP and up-time the operands are
 * swapped when reverse is false, so that order runs from largest to smallest.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace ObleNex.IQPhoenix.Controls
{
    // Implements the manual sorting of items by columns.
    class ListViewItemComparer : IComparer
    {
        private int column;
        private bool reverse;
        public ListViewItemComparer(int column, bool reverse)
        {
            this.column = column;
            this.reverse = reverse;
        }
        
        private int CompareIPStr(string ipX, string ipY)
        {
            // Each address splits into at most four parts; fewer than four or a non-numeric part
            // throws during the loop.
            string[] arrX = ipX.Split(new char[] { '.' }, 4);
            string[] arrY = ipY.Split(new char[] { '.' }, 4);
            int cmp = 0;
            for (int i = 0; i < 4; i++)
            {
                int xValue = int.Parse(arrX[i]);
                int yValue = int.Parse(arrY[i]);
                if (xValue != yValue)
                {
                    return( xValue-yValue);
                }
            }
            return (cmp);
        }

        // compares two up-time strings of the form "[days ...] hh:mm:ss"
        private int CompareDate(string dateX, string dateY)
        {
            double secsX = 0, secsY = 0;
            int secsDifference = 0;
            int xIdx = 0, yIdx = 0 ;
            int rtn = 0;
            string[] xParts = dateX.Split(new string[] { " " }, StringSplitOptions.None);
            string[] yParts = dateY.Split(new string[] { " " }, StringSplitOptions.None);

            // AddDays is an additional string if camera powered on more than day ago
            if (xParts.Length == 5)
                xIdx = 4;
            else
                xIdx = 3;

            if (yParts.Length == 5)
                yIdx = 4;
            else
                yIdx = 3;

            // check for Powered on X days and handle accordingly
            if (xParts.Length > 1)
            {
                // The first part is a day count: parts ["2", a, b, c, "01:00:00"] give 2 * 86400 +
                // 3600 = 176400 seconds.
                secsX = Convert.ToDouble(xParts[0]) * 86400 + TimeSpan.Parse(xParts[xIdx]).TotalSeconds;
            }
            else if (dateX == "--")
            {
                secsX = 0;
            }
            else
            {
                // A single part other than "--" must parse as a TimeSpan, e.g. "00:10:00" gives
                // 600 seconds.
                TimeSpan xTime = TimeSpan.Parse(xParts[0]);
                secsX = xTime.TotalSeconds;
            }

            // check for Powered on X days and handle accordingly
            if (yParts.Length > 1)
            {
                secsY = Convert.ToDouble(yParts[0]) * 86400 + TimeSpan.Parse(yParts[yIdx]).TotalSeconds;
            }
            else if (dateY == "--")
            {
                secsY = 0;
            }
            else
            {
                secsY = TimeSpan.Parse(yParts[0]).TotalSeconds;
            }

            // Equal up-times return 0.
            secsDifference = Convert.ToInt32(secsX) - Convert.ToInt32(secsY);
            if (secsDifference < 0)
                rtn = -1;
            else if (secsDifference > 0)
                rtn = 1;

            return (rtn);
        }

        public int Compare(object x, object y)
        {
            // This ensures that items with problems are always at the bottom of list.
            CameraListViewItem xCamItem = (CameraListViewItem)x;
            CameraListViewItem yCamItem = (CameraListViewItem)y;

            // Once this chain is passed, both items have an associated camera.
            if (xCamItem.AssociatedCamera == null && yCamItem.AssociatedCamera != null)
            {
                if (reverse == false)
                    return -1;
                else
                    return 1;
            }
            else if (xCamItem.AssociatedCamera != null && yCamItem.AssociatedCamera == null)
            {
                if (reverse == false)
                    return 1;
                else
                    return -1;
            }
            else if (xCamItem.AssociatedCamera == null && yCamItem.AssociatedCamera == null)
            {
                if (reverse == false)
                    return String.Compare(xCamItem.Text, yCamItem.Text, true);
                else
                    return String.Compare(yCamItem.Text, xCamItem.Text, true);
            }

            // For IP address type we need to do special processing
            if (column == (int)CameraColumns.IP)
            {
                if (reverse == false)
                    return CompareIPStr(yCamItem.SubItems[column].Text, xCamItem.SubItems[column].Text);
                else
                    return CompareIPStr(xCamItem.SubItems[column].Text, yCamItem.SubItems[column].Text);
            }
            else if (column == (int)CameraColumns.UP_TIME)
            {
                if (reverse == false)
                    return CompareDate(yCamItem.SubItems[column].Text, xCamItem.SubItems[column].Text);
                else
                    return CompareDate(xCamItem.SubItems[column].Text, yCamItem.SubItems[column].Text);
            }

            // sort the rest with the OS sorting algorithm
            if (reverse == false)
                return String.Compare(((ListViewItem)x).SubItems[column].Text, ((ListViewItem)y).SubItems[column].Text);
            else
                return String.Compare(((ListViewItem)y).SubItems[column].Text, ((ListViewItem)x).SubItems[column].Text);
        }
    }
    
}
