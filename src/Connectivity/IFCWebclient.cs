/*
 * Wraps the asynchronous string download and upload calls of a web client; each call returns at
 * once and its result arrives through the matching completed event.
 */
using System;
using System.Text;
using System.Net;

namespace ZalbeLor.Connectivity
{
    public interface IFCWebclient : IDisposable
    {
        Encoding Encoding { get; set; }
        WebHeaderCollection Headers { get; set; }
        void DownloadStringAsync(Uri urlToDownloadFrom);
        void UploadStringAsync(Uri address, string method, string data);

        event DownloadStringCompletedEventHandler DownloadStringCompleted;
        event UploadStringCompletedEventHandler UploadStringCompleted;
    }
}
