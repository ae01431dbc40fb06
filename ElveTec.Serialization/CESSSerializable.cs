using System;

namespace ElveTec.Serialization
{
    /// <summary>
    /// Used to mark a class as serializable.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class, Inherited = true)]
    public class CESSSerializable : Attribute
    {
        /// <summary>
        /// Only the presence of this attribute is checked; a type marked with it is written as
        /// nested elements rather than as a single value.
        /// </summary>
        public CESSSerializable() : base() { }
    }
}
