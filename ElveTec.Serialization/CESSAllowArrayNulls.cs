using System;

namespace ElveTec.Serialization
{
    /// <summary>
    /// Used to mark an array to enable nulls in place of missing array indexes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CESSAllowArrayNulls : Attribute
    {
        /// <summary>
        /// Without this mark, empty slots of a non-primitive, non-string element type are filled
        /// with new instances after loading.
        /// </summary>
        public CESSAllowArrayNulls() : base() { }
    }
}
