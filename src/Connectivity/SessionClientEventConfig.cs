/*
 * Declares the callback that hands a finished CloudSession to its subscriber.
 */
namespace ZalbeLor.Connectivity
{
    public delegate void SessionClientCompletedEventHandler(object sender, CloudSession session);
}
