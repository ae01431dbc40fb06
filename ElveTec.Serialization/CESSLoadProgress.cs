/*
 * Marks a field so that loading its array or list reports per-element progress.
 */
using System;

namespace ElveTec.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class CESSLoadProgress : Attribute
    {
        public CESSLoadProgress() : base() { }
    }
}
