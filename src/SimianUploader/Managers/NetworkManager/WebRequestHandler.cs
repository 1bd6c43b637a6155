/*
 * Runs one asynchronous POST and reports its result once. sendPostData starts getting the request
 * stream. Its callback writes the post data and starts the response. The response callback stores
 * the text, then OnResponseReceived converts it through DTOFactory and invokes the listeners on
 * the control's dispatcher thread. A single args object, preset with the worker type and request
 * id, carries the outcome through every step.
 */
using Simian_Uploader.Utils;
using SimianUploader.Constants;
using System.Net;
using System.Windows.Controls;
using System.Windows;
using System;

namespace SimianUploader.Managers.NetworkManager
{
    internal class WebRequestHandler
    {
        //define delegate and event
        public event ResponseReceivedEventHandler ResponseReceived;
        /// <summary>
        /// Shared by all callbacks of this one request, so each handler instance serves exactly one
        /// request.
        /// </summary>
        private ResponseReceivedEventArgs args = new ResponseReceivedEventArgs();
        private String postData = "";

        private String url = "";
        private UserControl currentUserControl;

        public WebRequestHandler(String url, string postData, UserControl currentUserControl, int workerType, int requestId)
        {
            this.postData = postData;
            this.url = url;
            this.currentUserControl = currentUserControl;
            args.workerType = workerType;
            args.requestId = requestId;
        }

        public void sendPostData()
        {
            try
            {
                HttpWebRequest httpWebRequest = NetworkConnection.getWebRequestForPost(url,false);
                httpWebRequest.BeginGetRequestStream(GetRequestStreamCallback, httpWebRequest);
            }
            catch (Exception ex)
            {
                LoggingUtils.WriteLogToFile("Exception in WebRequestHandler.sendPostData: " + ex.Message);
                args.isConnectionError = true;
                args.isError = true;
                args.responseObject = ex.Message;
                OnResponseReceived(args);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Any failure, while writing the body or while starting the
        /// response, is reported as a connection error with a readable message.
        /// </summary>
        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest httpWebRequest = NetworkConnection.getWebRequestStreamCallback(asynchronousResult, postData);
                httpWebRequest.BeginGetResponse(GetResponseCallback, httpWebRequest);
            }
            catch (Exception ex)
            {
                LoggingUtils.WriteLogToFile("Exception in WebRequestHandler.GetRequestStreamCallback: " + ex.Message);
                args.isConnectionError = true;
                args.isError = true;
                args.responseObject = "Cannot connect to the Simian server. (Message: " + ex.Message + ")";
                OnResponseReceived(args);
            }
        }

        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            // If the result is null, responseObject stays null. OnResponseReceived then replaces
            // the args with a "Session Expired" connection error.
            string result = NetworkConnection.getResponseCallback(asynchronousResult);
            if (result != null)
            {
                args.isError = false;
                args.responseObject = result;
            }
            OnResponseReceived(args);
        }

        /// <summary>
        /// Does nothing when there are no listeners. Null args, or a null response, become a fresh
        /// error object, which loses the worker type and request id. Successful text is converted
        /// by DTOFactory before dispatch. Error args are passed on unchanged.
        /// </summary>
        public void OnResponseReceived(ResponseReceivedEventArgs e)
        {
            if (ResponseReceived != null)
            {
                if (e == null || e.responseObject == null)
                {
                    e = new ResponseReceivedEventArgs();
                    e.isConnectionError = true;
                    e.isError = true;
                    e.responseObject = "Session Expired";
                }
                else if (!e.isError)
                {
                    e = DTOFactory.createObjectFromString(e);
                }
                // call all event listener delegates on the UI thread
                runinuithread(e);
            }
        }


        private void runinuithread(ResponseReceivedEventArgs e)
        {
            // Dispatcher.Invoke blocks the calling thread until the listeners on the control's UI
            // thread have returned.
            currentUserControl.Dispatcher.Invoke(ResponseReceived, e);
        }
    }
}
