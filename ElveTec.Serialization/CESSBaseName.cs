using System;

namespace ElveTec.Serialization
{
    /// <summary>
    /// Used to mark a class as the base class for CESS, and serialization for all 
    /// sub classes is allowed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class CESSBaseName : CESSName
    {
        /// <summary>
        /// Serializes this field with the given name.
        /// </summary>
        /// <param name="Name">Primary field.</param>
        public CESSBaseName(string Name, params string[] OtherNames) : base(Name, OtherNames)
        {
            
        }
    }
}
