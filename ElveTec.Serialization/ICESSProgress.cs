namespace ElveTec.Serialization
{
    /// <summary>
    /// Used to monitor progress of decerialization.
    /// </summary>
    public interface ICESSProgress
    {
        /// <summary>
        /// Called for each loaded element with the dotted category path, the count loaded so far
        /// and the total.
        /// </summary>
        void LoadingProgress(string Name, int Current, int Max);
    }
}
