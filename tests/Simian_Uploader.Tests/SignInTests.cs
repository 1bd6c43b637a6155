using System;
using System.Net;
using System.Web;
using SimianUploader.Constants;
using SimianUploader.DTO;
using SimianUploader.Managers.NetworkManager;
using Xunit;

namespace Simian_Uploader.Tests
{
    /// <summary>
    /// The sign-in request as WebRequestHandler runs it: the form body, the answer, and DTOFactory.
    /// </summary>
    public class SignInTests
    {
        /// <summary>
        /// Runs the same steps as WebRequestHandler, but synchronously: open the request stream,
        /// write the form, then read the response.
        /// </summary>
        private static ResponseReceivedEventArgs SignIn(TestServer server, string userName, string password)
        {
            ServerConstants.BASE_SIMIAN_URL = server.Url;
            HttpWebRequest request = NetworkConnection.getWebRequestForPost(ServerConstants.BASE_SIMIAN_URL + ServerConstants.URL_SERVICE_AUTHENTICATION, false);
            IAsyncResult streamResult = request.BeginGetRequestStream(null, request);
            request = NetworkConnection.getWebRequestStreamCallback(streamResult, PostDataFactory.SignInFactory(userName, password));
            string answer = NetworkConnection.getResponseCallback(request.BeginGetResponse(null, request));
            ResponseReceivedEventArgs args = new ResponseReceivedEventArgs();
            args.workerType = BackgroundWorkerType.SIGN_IN;
            args.responseObject = answer;
            return DTOFactory.createObjectFromString(args);
        }

        [Fact]
        public void SignInSendsTheWholePasswordAndReturnsTheUser()
        {
            using (TestServer server = new TestServer((path, body) => "{\"root\":{\"user_id\":\"42\",\"auth_token\":\"tok-1\"}}"))
            {
                // Non-ASCII characters and &, =, +, %20 check the form encoding. Left unescaped,
                // they would split or change the password field.
                ResponseReceivedEventArgs result = SignIn(server, "jürgen", "pä&ss=+%20");

                Assert.False(result.isError);
                UserObject user = Assert.IsType<UserObject>(result.responseObject);
                Assert.Equal("42", user.UserId);
                Assert.Equal("tok-1", user.ApiToken);
                Assert.Equal(ServerConstants.URL_SERVICE_AUTHENTICATION, server.Requests[0].Key);
                var form = HttpUtility.ParseQueryString(server.Requests[0].Value);
                Assert.Equal("jürgen", form["connect_un"]);
                // "%20" must arrive as written, so '%' itself has to be escaped.
                Assert.Equal("pä&ss=+%20", form["connect_pw"]);
                Assert.Equal("json", form["output_format"]);
            }
        }

        [Fact]
        public void GzippedAnswerIsUnpacked()
        {
            using (TestServer server = new TestServer((path, body) => "{\"root\":{\"user_id\":\"7\",\"auth_token\":\"zip\"}}"))
            {
                // The header makes TestServer gzip the body, and the client has to unpack it.
                server.BeforeReply = response => response.AddHeader("Content-Encoding", "gzip");

                ResponseReceivedEventArgs result = SignIn(server, "user", "pw");

                Assert.Equal("zip", Assert.IsType<UserObject>(result.responseObject).ApiToken);
            }
        }

        [Fact]
        public void RefusedSignInCarriesTheServersMessage()
        {
            // A JSON answer with status "error" is a refusal, not a connection error; its message
            // becomes the response object.
            using (TestServer server = new TestServer((path, body) => "{\"root\":{\"status\":\"error\",\"message\":\"Wrong password\"}}"))
            {
                ResponseReceivedEventArgs result = SignIn(server, "user", "bad");

                Assert.True(result.isError);
                Assert.False(result.isConnectionError);
                Assert.Equal("Wrong password", result.responseObject);
            }
        }

        [Fact]
        public void AnswerThatIsNotJsonIsAConnectionError()
        {
            // An answer that is not JSON, such as an HTML error page, counts as a connection
            // error.
            using (TestServer server = new TestServer((path, body) => "<html>Not found</html>"))
            {
                ResponseReceivedEventArgs result = SignIn(server, "user", "pw");

                Assert.True(result.isError);
                Assert.True(result.isConnectionError);
            }
        }
    }
}
