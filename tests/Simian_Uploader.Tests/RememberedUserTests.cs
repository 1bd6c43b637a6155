using Simian_Uploader.Properties;
using SimianUploader.DTO;
using SimianUploader.Helpers;
using SimianUploader.Managers.DataManager;
using SimianUploader.Utils;
using Xunit;

namespace Simian_Uploader.Tests
{
    /// <summary>
    /// "Remember me" keeps the user for the next start; logging out forgets it.
    /// </summary>
    public class RememberedUserTests
    {
        [Fact]
        public void RememberedUserIsKeptUntilLogout()
        {
            UserObject user = new UserObject();
            user.UserId = "42";
            user.ApiToken = "tok";
            user.UserName = "anna";
            user.SimianUrl = "media.example.test";
            // Writes to the real isolated store of the account running the tests.
            IsolatedStorageUtils.SaveUserObject(user);
            DataManager.Instance.CurrentUser = user;
            // Any non-empty Base64 value will do; only its clearing is checked.
            Settings.Default.Session = "c2Vzc2lvbg==";

            UserObject stored = IsolatedStorageUtils.GetUserObject();
            Assert.Equal("tok", stored.ApiToken);
            Assert.Equal("media.example.test", stored.SimianUrl);

            // Logout must clear all three: the stored file, CurrentUser and Session.
            LogoutHelper.PerformLogout();

            Assert.Null(IsolatedStorageUtils.GetUserObject());
            Assert.Null(DataManager.Instance.CurrentUser);
            // Session goes back to the empty string, not null.
            Assert.Equal("", Settings.Default.Session);
        }
    }
}
