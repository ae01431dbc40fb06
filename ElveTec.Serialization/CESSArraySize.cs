using System;

namespace ElveTec.Serialization
{
    /// <summary>
    /// Used to mark how large an array should be.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CESSArraySize : Attribute
    {
        /// <summary>
        /// The size of the array.
        /// </summary>
        public int Size;

        /// <summary>
        /// Constructor
        /// </summary>
        public CESSArraySize(int Size) : base()
        {
            // Loading requires a non-zero size; a Value element whose Index is at or past this
            // size makes SetValue throw.
            this.Size = Size;
        }
    }
}
