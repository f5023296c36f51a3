/*
 * Declares the WISPr client callbacks: completion carries event arguments, and failure carries a
 * WisprClientError.
 */
namespace ZalbeLor.Connectivity.Wispr
{    
    public delegate void WisprClientCompletedEventHandler(object sender, WisprCompletedEventArgs wcea);
    public delegate void WisprClientFailedEventHandler(object sender, WisprClientError reason);
}
