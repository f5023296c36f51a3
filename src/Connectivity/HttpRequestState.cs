/*
 * Carries the state of one HTTP exchange: the request, the response, the response stream, a
 * 1024-byte read buffer and a builder for the decoded text.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

namespace ZalbeLor.Connectivity
{
    internal class HttpRequestState
    {
        const int BufferSize = 1024;
        public StringBuilder RequestData;
        public byte[] BufferRead;
        public HttpWebRequest Request;
        public HttpWebResponse Response;
        public Stream ResponseStream;
        /// <summary>
        /// A Decoder keeps state between calls, so a multi-byte UTF-8 character split across two
        /// buffer reads still decodes correctly.
        /// </summary>
        public Decoder StreamDecode = Encoding.UTF8.GetDecoder();
        public HttpRequestState()
        {
            BufferRead = new byte[BufferSize];
            RequestData = new StringBuilder(String.Empty);
            Request = null;
            ResponseStream = null;
        }

    }
}
