/*
 * Carries one request's outcome to its listeners: the error flags, the response or an error
 * message, and the worker type and request id it came from.
 */
using System;

namespace SimianUploader.Managers.NetworkManager
{
    // declare delegate
    public delegate void ResponseReceivedEventHandler(ResponseReceivedEventArgs e);

    // property/object bag
    public class ResponseReceivedEventArgs : EventArgs
    {
        public bool isError { get; set; }
        public bool isConnectionError { get; set; }
        public object responseObject { get; set; }
        public Int32 workerType { get; set; }
        public Int32 requestId { get; set; }
    }
}
