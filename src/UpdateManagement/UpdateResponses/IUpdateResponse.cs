/*
 * Declares an internal update response that shows its dialog and returns a bool.
 */
using System;

namespace ZalbeLor.UpdateManagement.UpdateResponses
{
    interface IUpdateResponse
    {
        bool displayResponseDialog(Boolean showEvenIfNoUpdate);
    }
}
