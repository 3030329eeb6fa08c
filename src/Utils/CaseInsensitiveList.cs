/*
 * Keeps strings whose Contains and IndexOf ignore case, using a linear scan. These methods hide
 * the List<string> versions rather than override them, so they apply only through a
 * CaseInsensitiveList reference, and Add still accepts duplicates.
 */
using System;
using System.Collections.Generic;

namespace ObleNex.IQPhoenix.Utils
{
    public class CaseInsensitiveList : List<string>
    {
        public CaseInsensitiveList()
        {
        }

        public new bool Contains(string item)
        {
            foreach (string s in this)
            {
                if (String.Compare(s, item, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        public new int IndexOf(string item)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (String.Compare(this[i], item, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
