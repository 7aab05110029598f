using System;
using System.Collections;
using System.Xml.Serialization;

namespace MHFileTypeLib
{
    /// <summary>
    /// derives from CollectionBase. All we need to serialize is
    /// a string array of extensions. Unfortunately, there is
    /// no way that I know to serialize an inner list in CollectionBase.
    /// Grr. I am violating DRY (need string array here, and repeat the
    /// add in here.
    /// </summary>
    [Serializable]
    public class MHFileExtensions : CollectionBase
    {
        /// <summary>
        /// nothing special to construct
        /// </summary>
        public MHFileExtensions() { }

        /// <summary>
        /// set the innerlist args
        /// </summary>
        /// <param name="extension">string extension we want to add</param>
        public void Add(string extension)
        {
            InnerList.Add(extension);
        }

        /// <summary>
        /// an indexer for our inner list
        /// </summary>
        public string this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException when index is outside 0..Count-1.
                return (string)InnerList[index];
            }
            set
            {
                InnerList[index] = value;
            }
        }

        /// <summary>
        /// a property for what we need public. in this case, a string array.
        /// </summary>
        public string[] Extensions
        {
            get
            {
                // A non-string entry in the inner list makes this cast throw InvalidCastException.
                return (string[])InnerList.ToArray(typeof(string));
            }
        }
        
        /// <summary>
        /// MHFileExtensions have be copied lately; i.e. when we populate
        /// listvies. As we modify extensions, we need to copy.
        /// </summary>
        /// <returns>copy of MHFileExtensions</returns>
        public MHFileExtensions Copy()
        {
            // The copy gets its own list, so adding, removing or sorting it leaves this instance
            // unchanged.
            MHFileExtensions copy = new MHFileExtensions();
            foreach (string s in this.Extensions)
            {
                copy.Add(s);
            }
            return copy;
        }
        
        public void Sort()
        {
            // Sorts in place with the default comparer; {"txt","doc"} becomes {"doc","txt"}.
            InnerList.Sort();
        }
    }
}
