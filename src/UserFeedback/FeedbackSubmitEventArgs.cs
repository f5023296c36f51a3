/*
 * Carries the venue row and feedback type for a feedback submission event.
 */
using System;
using ZalbeLor.VenueManagement.VenueData;

namespace ZalbeLor.UserFeedback
{
    public class FeedbackSubmitEventArgs : EventArgs
    {
        public VenueDataTableRow VenueDetails { get; set; }

        public FeedbackType FeedbackType { get; set; }
    }
}
