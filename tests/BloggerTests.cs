/*
 * Runs moBlog's Blogger, proxy and LiveSpaces jobs end to end through the forms. It uses the
 * WordpressTests helpers, which are imported statically. Each test calls Start to get frmHome on
 * an empty data file, then adds a profile with AddProfile and drives private menu handlers through
 * Click. Results are checked on frmHome's static selectedProfile and selectedBlog, on the lbPosts
 * list, or by throwing calls to frmHome.moblogger. The account and port come from environment
 * variables, which have no defaults here.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Google.GData.Photos;
using Xunit;
using static moBlog.Tests.WordpressTests;

namespace moBlog.Tests
{
    /// <summary>
    /// The Blogger, proxy and LiveSpaces jobs, against the stand-in that scripts/hosts.sh starts
    /// and http_proxy points at.
    /// </summary>
    public class BloggerTests
    {
        static readonly string user = Environment.GetEnvironmentVariable("STANDIN_USER");
        static readonly string password = Environment.GetEnvironmentVariable("STANDIN_PASSWORD");
        static readonly string standInPort = Environment.GetEnvironmentVariable("STANDIN_PORT");

        [Fact]
        public void BloggerGetsTheBlogsOfEveryPage()
        {
            frmHome home = Start();
            AddProfile(home, "Blogger", "", user, password);
            // The names are sorted before they are compared, so the order in which the blogs come
            // back does not matter.
            Assert.Equal(new[] { "Diary", "Notes", "Tales" }, frmHome.selectedProfile.Blogs.Select(b => b.BlogName).OrderBy(n => n));
            home.Close();
        }

        [Fact]
        public void BloggerWrongPasswordIsRefused()
        {
            frmHome home = Start();
            AddProfile(home, "Blogger", "", user, password);
            Profile profile = frmHome.selectedProfile;
            profile.Password = "wrong";
            // GetBlogs takes the profile by ref. A refused login must throw and must leave the
            // three blogs from the earlier successful call in place.
            Assert.ThrowsAny<Exception>(() => frmHome.moblogger.GetBlogs(ref profile));
            Assert.Equal(3, profile.Blogs.Count);
            home.Close();
        }

        [Fact]
        public void BloggerPublishListEditAndDelete()
        {
            frmHome home = Start();
            AddProfile(home, "Blogger", "", user, password);
            string image = Path.GetTempFileName();
            string title = "Blogger " + Guid.NewGuid();
            frmPost form = OpenPost(home, false);
            Write(form, title, "see <#img>" + image + "<#img/>", "alpha,beta");
            Click(form, "mnuPublish_Click");
            // GetTempFileName leaves an empty file. Opening it for writing with FileShare.None
            // throws if anything still holds it, so this line checks that publishing let go of the
            // image file.
            File.Open(image, FileMode.Open, FileAccess.Write, FileShare.None).Close();

            ListBox list = Get<ListBox>(home, "lbPosts");
            Click(home, "mnuPublishedPosts_Click");
            Post published = list.Items.Cast<Post>().Single(p => p.Title == title);
            // Each "." around the URL stands for one quote character of either kind. The \d+
            // matches the numeric media id that the uploaded image was given.
            Assert.Matches("^see <img src=.https://picasaweb.google.com/data/media/\\d+. />$", published.Body);
            Assert.Equal("alpha,beta,", published.Tags);

            list.SelectedItem = published;
            form = OpenPost(home, true);
            Write(form, title, "changed <#img>" + image + "<#img/>", published.Tags);
            Click(form, "mnuPublish_Click");
            Click(home, "mnuPublishedPosts_Click");
            Post edited = list.Items.Cast<Post>().Single(p => p.Title == title);
            Assert.StartsWith("changed <img", edited.Body);
            // An equal PostId shows that the edit updated the same post instead of creating a new
            // one.
            Assert.Equal(published.PostId, edited.PostId);
            Assert.Equal("alpha,beta,", edited.Tags);
            PicasaService picasa = new PicasaService("moBlog-tests");
            picasa.setUserCredentials(user, password);
            // Both publishes carried an image, yet exactly one album named "moBlog" must exist, so
            // the second upload reused the album.
            Assert.Single(picasa.Query(new AlbumQuery(PicasaQuery.CreatePicasaUri(user))).Entries, e => e.Title.Text == "moBlog");

            list.SelectedItem = edited;
            Click(OpenPost(home, true), "mnuDeletePost_Click");
            Click(home, "mnuPublishedPosts_Click");
            Assert.DoesNotContain(list.Items.Cast<Post>(), p => p.Title == title);
            home.Close();
        }

        [Fact]
        public void ProxySettingsCarryBloggerRequests()
        {
            IWebProxy systemProxy = WebRequest.DefaultWebProxy;
            // Port 1 on loopback stands in for the system proxy, so requests can only reach the
            // server through moBlog's own saved proxy settings. The finally block puts the real
            // default back even if an assertion fails.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 1);
            try
            {
                frmHome home = Start();
                Get<CheckBox>(home, "chkProxy").Checked = true;
                Get<TextBox>(home, "txtProxyAddr").Text = "127.0.0.1";
                Get<TextBox>(home, "txtProxyPort").Text = standInPort;
                Click(home, "mnuSaveProxy_Click");
                AddProfile(home, "Blogger", "", user, password);
                Assert.Equal(3, frmHome.selectedProfile.Blogs.Count);

                // After the port is saved as 1, GetBlogs must fail. This shows that each call
                // reads the saved proxy setting instead of a value captured earlier.
                Get<TextBox>(home, "txtProxyPort").Text = "1";
                Click(home, "mnuSaveProxy_Click");
                Profile profile = frmHome.selectedProfile;
                Assert.ThrowsAny<Exception>(() => frmHome.moblogger.GetBlogs(ref profile));
                home.Close();
            }
            finally
            {
                WebRequest.DefaultWebProxy = systemProxy;
            }
        }

        [Fact]
        public void LiveSpacesGetsBlogsAndPublishes()
        {
            frmHome home = Start();
            // A LiveSpaces profile signs in with the WordPress account from WP_USER and
            // WP_PASSWORD.
            AddProfile(home, "LiveSpaces", "", Environment.GetEnvironmentVariable("WP_USER"), Environment.GetEnvironmentVariable("WP_PASSWORD"));
            Assert.Equal("moBlog", frmHome.selectedBlog.BlogName);
            string title = "LiveSpaces " + Guid.NewGuid();
            frmPost form = OpenPost(home, false);
            Write(form, title, "body", "");
            Click(form, "mnuPublish_Click");
            Click(home, "mnuPublishedPosts_Click");
            Assert.Contains(Get<ListBox>(home, "lbPosts").Items.Cast<Post>(), p => p.Title == title);
            home.Close();
        }
    }
}
