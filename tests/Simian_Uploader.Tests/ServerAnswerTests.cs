using System.Collections.Generic;
using System.Linq;
using Simian_Uploader.DTO;
using SimianUploader.DTO;
using SimianUploader.Managers.NetworkManager;
using Xunit;

namespace Simian_Uploader.Tests
{
    /// <summary>
    /// DTOFactory turning the server's answers into what the screens show.
    /// </summary>
    public class ServerAnswerTests
    {
        /// <summary>
        /// Asserting no error here lets each test check only what was parsed.
        /// </summary>
        private static object Parse(int workerType, string answer)
        {
            ResponseReceivedEventArgs args = new ResponseReceivedEventArgs();
            args.workerType = workerType;
            args.responseObject = answer;
            args = DTOFactory.createObjectFromString(args);
            Assert.False(args.isError);
            return args.responseObject;
        }

        [Theory]
        [InlineData("true", "1", 0)]
        [InlineData("1", "0", 2)]
        [InlineData("false", "true", 1)]
        [InlineData("0", "0", 3)]
        public void PermissionFollowsTheMediaAndProjectsTables(string media, string projects, int expected)
        {
            // Both "true" and "1" count as access, while "false" and "0" do not. The result is a
            // PermissionCode value.
            string answer = "{\"root\":{\"api_permissions\":{\"tables\":[{\"table\":\"media\",\"access\":\"" + media
                + "\"},{\"table\":\"projects\",\"access\":\"" + projects + "\"}]}}}";

            Assert.Equal(expected, Parse(BackgroundWorkerType.GET_PERMISSION, answer));
        }

        [Fact]
        public void CategoriesKeepOnlyActiveOnes()
        {
            // Inactive entries are dropped. The numeric id on one entry shows that mixed id types
            // do not stop parsing.
            var categories = (List<MediaLibraryCategory>)Parse(BackgroundWorkerType.GET_MEDIA_LIBRARY,
                "{\"root\":{\"media_type\":[{\"id\":\"3\",\"name\":\"Spots\",\"status\":\"Active\"},{\"id\":4,\"name\":\"Old\",\"status\":\"Inactive\"},{\"id\":5,\"name\":\"Print\",\"status\":\"Active\"}]}}");

            Assert.Equal(new[] { "3:Spots", "5:Print" }, categories.Select(c => c.Id + ":" + c.Name));
        }

        [Fact]
        public void CreditsAreReadInOrder()
        {
            // The sort_order values already follow array order, so this does not tell sorting
            // apart from sending order.
            var credits = (List<MediaAttributeType>)Parse(BackgroundWorkerType.GET_MEDIA_LIBRARY_CREDITS,
                "{\"root\":{\"media_attribute_type\":[{\"id\":\"11\",\"media_type_id\":\"3\",\"attribute_name\":\"Director\",\"attribute_type\":\"text\",\"sort_order\":\"1\",\"status\":\"Active\"},{\"id\":\"12\",\"media_type_id\":\"3\",\"attribute_name\":\"Agency\",\"attribute_type\":\"text\",\"sort_order\":\"2\",\"status\":\"Active\"}]}}");

            Assert.Equal(new[] { "11:Director", "12:Agency" }, credits.Select(c => c.Id + ":" + c.AttributeName));
        }

        [Fact]
        public void ProjectsKeepOnlyActiveOnes()
        {
            // Any status other than Active, here "Archived", is dropped. ToString gives the
            // project name.
            var projects = (List<Project>)Parse(BackgroundWorkerType.GET_PROJECT_LIST,
                "{\"root\":{\"project\":[{\"id\":\"8\",\"project_name\":\"Launch\",\"status\":\"Active\"},{\"id\":\"9\",\"project_name\":\"Closed\",\"status\":\"Archived\"}]}}");

            Assert.Equal("Launch", Assert.Single(projects).ToString());
        }

        [Fact]
        public void FoldersComeInTreeOrderIndentedByDepth()
        {
            // Children come before their parents in the answer. Output is depth-first, indented
            // four spaces per level. A missing or empty parent means a root, and inactive folders
            // are dropped.
            var folders = (List<Folder>)Parse(BackgroundWorkerType.GET_PROJECT_FOLDERS_LIST,
                "{\"root\":{\"project_category\":["
                + "{\"id\":\"3\",\"name\":\"Clips\",\"parent\":\"2\",\"status\":\"Active\"},"
                + "{\"id\":\"1\",\"name\":\"Video\",\"parent\":\"\",\"status\":\"Active\"},"
                + "{\"id\":\"4\",\"name\":\"Print\",\"status\":\"Active\"},"
                + "{\"id\":\"2\",\"name\":\"Edits\",\"parent\":\"1\",\"status\":\"Active\"},"
                + "{\"id\":\"5\",\"name\":\"Gone\",\"parent\":\"1\",\"status\":\"Inactive\"}]}}");

            Assert.Equal(new[] { "Video", "    Edits", "        Clips", "Print" }, folders.Select(f => f.ToString()));
        }
    }
}
