namespace ZalbeLor.Connectivity.Wispr
{
    public static class WisprConstants
    {
        /// <summary>
        /// WISPr 1.0 response code of an AuthenticationReply for a successful login.
        /// </summary>
        public const int WISPR_RESPONSE_CODE_LOGIN_SUCCEEDED = 50;
    }
}
