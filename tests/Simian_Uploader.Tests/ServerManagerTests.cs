using System.Web;
using SimianUploader.Constants;
using SimianUploader.Managers.DataManager;
using SimianUploader.Managers.NetworkManager;
using Xunit;

namespace Simian_Uploader.Tests
{
    /// <summary>
    /// The selection screen's calls: storage quota, managed tagging, the update notice, and the
    /// tags of a category.
    /// </summary>
    public class ServerManagerTests
    {
        [Fact]
        public void QuotaIsStoredInBytes()
        {
            // Each test points the static BASE_SIMIAN_URL at its own server, which is why tests
            // run one at a time.
            using (TestServer server = new TestServer((path, body) => "{\"root\":{\"total\":2,\"used\":1000}}"))
            {
                ServerConstants.BASE_SIMIAN_URL = server.Url;

                Assert.True(ServerManager.getQuota("tok"));

                Assert.Equal(ServerConstants.URL_SERVICE_GET_QUOTA, server.Requests[0].Key);
                // The token travels form-encoded in the body, not in the query string.
                Assert.Equal("tok", HttpUtility.ParseQueryString(server.Requests[0].Value)["auth_token"]);
                // total 2 × 1024³ = 2147483648 bytes.
                Assert.Equal(2147483648.0, DataManager.Instance.storageQuota);
                // used 1000 × 1024 = 1024000 bytes.
                Assert.Equal(1024000.0, DataManager.Instance.storageUsed);
            }
        }

        [Theory]
        [InlineData("true", true)]
        [InlineData("false", false)]
        public void ManagedTaggingIsOnOnlyForTrue(string managedTags, bool expected)
        {
            // Only the string "true" turns managed tagging on.
            using (TestServer server = new TestServer((path, body) => "{\"root\":{\"managed_tags\":\"" + managedTags + "\"}}"))
            {
                ServerConstants.BASE_SIMIAN_URL = server.Url;

                Assert.Equal(expected, ServerManager.CheckTaggingOption("tok"));
                Assert.Equal(ServerConstants.URL_SERVICE_GET_TAGGING_OPTION, server.Requests[0].Key);
            }
        }

        [Fact]
        public void TagsOfACategoryAreListed()
        {
            using (TestServer server = new TestServer((path, body) => "{\"root\":{\"media_tags\":[{\"tag\":\"beach\"},{\"tag\":\"summer\"}]}}"))
            {
                ServerConstants.BASE_SIMIAN_URL = server.Url;

                Assert.Equal(new[] { "beach", "summer" }, ServerManager.GetTagsForCategory("tok", "7"));

                var form = HttpUtility.ParseQueryString(server.Requests[0].Value);
                Assert.Equal("media_tags", form["section"]);
                // The filter is sent as "category_idEQ" followed by the category id.
                Assert.Equal("category_idEQ7", form["where"]);
            }
        }

        [Fact]
        public void TagsOfAnUnreachableServerAreAnEmptyList()
        {
            // Disposed before use, so the port refuses connections and the failure must turn into
            // an empty list.
            TestServer server = new TestServer((path, body) => "");
            server.Dispose();
            ServerConstants.BASE_SIMIAN_URL = server.Url;

            Assert.Empty(ServerManager.GetTagsForCategory("tok", "7"));
        }

        [Theory]
        [InlineData("2.4.0", true)]
        [InlineData("2.3.0", false)]
        public void UpdateIsOfferedOnlyForANewerVersion(string version, bool expected)
        {
            // Assumes the tested assembly's version is at least 2.3.0 and below 2.4.0.
            using (TestServer server = new TestServer((path, body) => "{\"version_win\":\"" + version + "\"}"))
            {
                ServerConstants.BASE_SIMIAN_URL = server.Url;

                Assert.Equal(expected, ServerManager.CheckForRtveUpdates());
            }
        }
    }
}
