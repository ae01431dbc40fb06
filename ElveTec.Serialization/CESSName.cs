using System;
using System.Collections.Generic;

namespace ElveTec.Serialization
{
    /// <summary>
    /// Used to mark a field for serialization and/or give it a XML element name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CESSName : Attribute
    {
        /// <summary>
        /// The primary name is the element name written on save; it is also the first entry of
        /// Names.
        /// </summary>
        private string _PrimaryName;
        private List<string> _Names = new List<string>();
        /// <summary>
        /// The primary or default name of the element to be serialized.
        /// </summary>
        internal string PrimaryName { get { return _PrimaryName; } }

        /// <summary>
        /// (Internal)A list of names for this field, including the primary one.
        /// </summary>
        internal List<string> Names { get { return _Names; } }

        /// <summary>
        /// Serializes this field with the given name.
        /// </summary>
        /// <param name="Name">Primary field.</param>
        public CESSName(string Name, params string[] OtherNames) : base()
        {
            _PrimaryName = Name;
            _Names.Add(Name);
            
            // Alternative names are accepted only when loading, so a renamed element can still be
            // read from older files.
            foreach (string Value in OtherNames)
            {
                _Names.Add(Value);
            }
        }
    }
}
