/*
 * Lets a deserialized object run its own code once its fields are set.
 */
namespace ElveTec.Serialization
{
    public interface ICESSPostDeserialize
    {
        void PostDeserialize();
    }
}
