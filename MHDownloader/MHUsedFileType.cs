/*
 * Keeps a serializable list of description/flag pairs, where the description identifies an entry
 * and Use holds its flag. Lookup, Contains and Remove by description scan the list in order and
 * act on the first exact match. Sort orders entries by description through the comparer, and
 * Descriptions returns the descriptions in the list's current order.
 */
using System;
using System.Collections;

namespace MHDownloader
{
    [Serializable]
    public class MHUsedFileType
    {
        private bool _use;
        public string _description;
        public MHUsedFileType() { _use = false; _description = ""; }
        public MHUsedFileType(string description) { _description = description; _use = false; }
        public MHUsedFileType(string description, bool use) { _use = use; _description = description; }
        public bool Use { get { return _use; } set { _use = value; } }
        public string Description { get { return _description; } set { _description = value; } }
    }

    [Serializable]
    public class MHUsedFileTypes : System.Collections.CollectionBase
    {
        public MHUsedFileTypes() : base() { }

        /// <summary>
        /// Returns the first entry with exactly this description, or null when none matches.
        /// </summary>
        public MHUsedFileType this[string description]
        {
            get
            {
                foreach (MHUsedFileType type in this.InnerList)
                {
                    if (type.Description == description) return type;
                }
                return null;
            }
        }

        /// <summary>
        /// Does not check for an existing description, so duplicates can be added.
        /// </summary>
        public void Add(MHUsedFileType item) { this.InnerList.Add(item); }
        /// <summary>
        /// Matches by description, not by reference.
        /// </summary>
        public bool Contains(MHUsedFileType item)
        {
            foreach (MHUsedFileType type in this.InnerList)
            {
                if (type.Description == item.Description) return true;
            }
            return false;
        }
        public bool Contains(string description)
        {
            foreach (MHUsedFileType type in this.InnerList)
            {
                if (type.Description == description) return true;
            }
            return false;
        }
        /// <summary>
        /// ArrayList.Remove uses default equality, so only this same instance is removed, not
        /// another object with an equal description.
        /// </summary>
        public void Remove(MHUsedFileType item) { this.InnerList.Remove(item); }
        public void Remove(string description)
        {
            // i stops at the first match's index, or reaches Count if there is none; for entries
            // "a" and "b" with "c" sought, i is 2 and nothing is removed.
            int i = 0;
            foreach (MHUsedFileType type in this.InnerList)
            {
                if (type.Description == description) break;
                i++;
            }
            if (i < this.InnerList.Count)
                this.InnerList.RemoveAt(i);
        }

        public void Sort() { this.InnerList.Sort(new MHUsedFileTypeComparer()); }
        public string[] Descriptions()
        {
            ArrayList al = new ArrayList();
            foreach (MHUsedFileType type in this.InnerList)
            {
                al.Add(type.Description);
            }
            return (string[])al.ToArray(typeof(string));
        }
    }
    public class MHUsedFileTypeComparer : System.Collections.IComparer
    {
        /// <summary>
        /// Both arguments must be MHUsedFileType or the cast throws; a null description on x also
        /// throws.
        /// </summary>
        public int Compare(object x, object y)
        {
            return ((MHUsedFileType)x).Description.CompareTo(((MHUsedFileType)y).Description);
        }
    }
}
