namespace ElveTec.Serialization
{
    /// <summary>
    /// CESS Exception Handler
    /// </summary>
    public sealed class CESSException 
    : System.Exception
    {
        /// <summary>
        /// Instantiator of class
        /// </summary>
        /// <param name="Message">Exception message to be raised.</param>
        public CESSException( string Message )
        : base( Message )
        { }

    /// <summary>
    /// Instantiator of class
    /// </summary>
    /// <param name="Message">Exception message to be raised.</param>
    /// <param name="Inner">Inner exception wrapped by this exception.</param>
    public CESSException( string Message, System.Exception Inner )
    : base( Message, Inner )
    { }
    }
}
