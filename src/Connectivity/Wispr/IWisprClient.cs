/*
 * Defines a WISPr client whose Login and Logoff report their outcome through paired completed and
 * failed events; callers can check LoginIsPossible or LogoutIsPossible first, and
 * UpdateWisprConfig returns a bool result.
 */
using System;

namespace ZalbeLor.Connectivity.Wispr
{
    public interface IWisprClient
    {
        bool Busy { get; set; }

        event WisprClientCompletedEventHandler LoginCompleted;
        event WisprClientFailedEventHandler LoginFailed;

        event WisprClientCompletedEventHandler LogoffCompleted;
        event WisprClientFailedEventHandler LogoffFailed;

        Boolean LoginIsPossible();
        Boolean LogoutIsPossible();

        bool UpdateWisprConfig(WISPAccessGatewayParam wisprTags);
        void Logoff();
        void Login(String username, String password);
    }
}
