/*
 * Lists what feedback concerns: the application, a venue map or venue details.
 */
namespace ZalbeLor.UserFeedback
{
    public enum FeedbackType
    {
        Application,
        VenueMap,
        VenueDetails
    }
}
