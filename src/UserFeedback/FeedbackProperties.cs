using ZalbeLor.VenueManagement.VenueData;

namespace ZalbeLor.UserFeedback
{
    /// <summary>
    /// What a feedback carries: its type, the venue it is about (VenueMap and VenueDetails
    /// feedback) and the user's message.
    /// </summary>
    public class FeedbackProperties
    {
        public FeedbackType FeedbackType { get; set; }
        public VenueDataTableRow VenueDetails { get; set; }
        public string Message { get; set; }
    }
}
