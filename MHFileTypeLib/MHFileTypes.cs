using System;
using System.Collections;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace MHFileTypeLib
{
    /// <summary>
    /// Key = description of extensions
    /// Value : MHFileExtensions
    ///         (ArrayList of extensions)
    /// </summary>
    [Serializable]
    public class MHFileTypes : Hashtable
    {
        /// <summary>
        /// normal constructor
        /// </summary>
        public MHFileTypes() : base() { }

        /// <summary>
        /// deserialization constructor, for ISerializable support
        /// </summary>
        protected MHFileTypes(SerializationInfo info, StreamingContext context) : 
            base(info, context) { }

        /// <summary>
        /// overridden ISerializable method
        /// </summary>
        /// <param name="si"> serialization info </param>
        /// <param name="context"> streaming context </param>
        public override void GetObjectData(SerializationInfo si, StreamingContext context)
        {
            // The base writes the hashtable's buckets, so this class adds no fields of its own to
            // the stream.
            base.GetObjectData(si, context);
        }
        
        /// Add function that takes desciption and extensions
        /// we use this instead of normal add because we enforce
        /// adding a MHFileExtensions obj into the hash table
        /// description
        public void Add(string description, MHFileExtensions extensions)
        {
            // Hashtable.Add throws on a duplicate description; use the indexer to replace an
            // existing group.
            base.Add(description, extensions);
        }

        /// <summary>
        /// typed indexer over the descriptions
        /// </summary>
        /// <param name="description">key in columns. they want english</param>
        /// <returns> Extensions, or null </returns>
        new public MHFileExtensions this[string description]
        {
            get
            {
                // A missing key or a value that is not MHFileExtensions both give null here, never
                // an exception.
                return (base[description] as MHFileExtensions);
            }
            set
            {
                // Setting replaces any existing entry and adds a new one without throwing, unlike
                // Add.
                base[description] = value;
            }
        }

        public string [] SortedKeys
        {
            get
            {
                // The array is sized from Keys.Count, so the table must not change between sizing
                // and the copy.
                string [] keys = new string[Keys.Count];
                Keys.CopyTo(keys, 0);
                // Sorting uses the default string comparer and is culture sensitive; an empty
                // table gives an empty array.
                Array.Sort<string>(keys);
                return keys;
            }
        }
    }
}
