namespace ZalbeLor.UserFeedback
{
    public interface IFeedbackManager
    {
        /// <summary>
        /// Sending and monitoring of messages.
        /// </summary>
        /// <param name="details">Content of the feedback to send</param>
        void sendEmailWithLocalClient(FeedbackProperties details);
        /// <summary>
        /// Alternative to the local-client path that takes the same FeedbackProperties details.
        /// </summary>
        void sendEmailWithSmtp(FeedbackProperties details);
    }
}
