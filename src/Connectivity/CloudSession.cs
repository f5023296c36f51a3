namespace ZalbeLor.Connectivity
{
    /// <summary>
    /// A session with the operator's cloud, handed on by SessionClientCompletedEventHandler.
    /// </summary>
    public class CloudSession
    {
    }
}
