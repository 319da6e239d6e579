/*
 * Drives moBlog's WinForms forms by reflection against a local WordPress blog and provides the
 * helpers that BloggerTests reuses. Get reads a private field of a form, Click calls a private
 * event handler with the form as sender, and Start deletes the data file before frmHome is shown.
 * Most tests go through StartWordpress, then call menu handlers and check frmHome's static
 * selections, the lbPosts list, or a fresh moBlog.Load() of the saved file. Parallel test runs are
 * switched off for the whole assembly, so tests that share the data file and frmHome's static
 * fields run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CookComputing.XmlRpc;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace moBlog.Tests
{
    /// <summary>
    /// The jobs through frmHome, frmPost and moBlog, against the local WordPress that
    /// scripts/hosts.sh starts. Each test makes its own forms on its own thread.
    /// </summary>
    public class WordpressTests
    {
        /// <summary>
        /// Each of the three settings falls back to a fixed local default when its environment
        /// variable is unset.
        /// </summary>
        static readonly string blogURL = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("WP_PORT") ?? "8080");
        static readonly string user = Environment.GetEnvironmentVariable("WP_USER") ?? "admin";
        static readonly string password = Environment.GetEnvironmentVariable("WP_PASSWORD") ?? "moblog-pass";

        internal static T Get<T>(Form form, string name)
        {
            // Only private instance fields declared on the form's runtime type are found. A wrong
            // name gives null from GetField and so a NullReferenceException, and a field of
            // another type fails the cast.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        internal static void Click(Form form, string handler)
        {
            // The handler must be a private instance method that takes (object, EventArgs). Any
            // exception it throws reaches the caller wrapped in a TargetInvocationException.
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
        }

        /// <summary>
        /// Starts frmHome on an empty data file.
        /// </summary>
        internal static frmHome Start()
        {
            // File.Delete does nothing when the file is absent, so Start also works on a first
            // run.
            File.Delete(moBlog.DataFile);
            frmHome home = new frmHome();
            home.Show();
            return home;
        }

        /// <summary>
        /// Adds a profile through the Profile tab and gets its blogs.
        /// </summary>
        internal static void AddProfile(frmHome home, string provider, string url, string name, string pass)
        {
            Get<ComboBox>(home, "cbProvider").Text = provider;
            Get<TextBox>(home, "txtBlogURL").Text = url;
            Get<TextBox>(home, "txtUsername").Text = name;
            Get<TextBox>(home, "txtPassword").Text = pass;
            // Blogs are fetched only after the profile has been added. Later checks then find them
            // on frmHome.selectedProfile.
            Click(home, "mnuAddProfile_Click");
            Click(home, "mnuGetBlogs_Click");
        }

        /// <summary>
        /// Opens frmPost from frmHome, on the selected post when open is true.
        /// </summary>
        internal static frmPost OpenPost(frmHome home, bool open)
        {
            Click(home, open ? "mnuOpenPost_Click" : "mnuNewPost_Click");
            // Application.OpenForms lists forms in the order they were opened, so the last frmPost
            // is the one the handler just opened.
            return Application.OpenForms.OfType<frmPost>().Last();
        }

        internal static void Write(frmPost form, string title, string body, string tags)
        {
            Get<TextBox>(form, "txtTitle").Text = title;
            Get<TextBox>(form, "txtBody").Text = body;
            Get<TextBox>(form, "txtTags").Text = tags;
        }

        static frmHome StartWordpress()
        {
            frmHome home = Start();
            AddProfile(home, "Wordpress", blogURL, user, password);
            return home;
        }

        [Fact]
        public void StartMovesTheOldDataFileAndListsItsProfiles()
        {
            // Only the old file moBlog.xml is left in ApplicationDataDirectory. The checks that
            // follow require frmHome to load its profile, remove the directory and show "No Blog"
            // for a profile that has no blogs.
            File.Delete(moBlog.DataFile);
            Directory.CreateDirectory(moBlog.ApplicationDataDirectory);
            File.WriteAllText(moBlog.ApplicationDataDirectory + @"\moBlog.xml", "<moBlog><Profiles><Profile><Provider>Wordpress</Provider><Username>old</Username></Profile></Profiles></moBlog>");
            frmHome home = new frmHome();
            home.Show();
            Assert.Equal("old", frmHome.selectedProfile.Username);
            Assert.False(Directory.Exists(moBlog.ApplicationDataDirectory));
            Assert.Equal("No Blog", frmHome.selectedBlog.ToString());
            home.Close();
        }

        [Fact]
        public void ProfilesAndProxySettingsAreSaved()
        {
            frmHome home = Start();
            Get<ComboBox>(home, "cbProvider").Text = "Wordpress";
            Get<TextBox>(home, "txtUsername").Text = "first";
            Click(home, "mnuAddProfile_Click");
            Get<TextBox>(home, "txtAuthorName").Text = "Author";
            Click(home, "mnuEditProfile_Click");
            Get<CheckBox>(home, "chkProxy").Checked = true;
            Get<TextBox>(home, "txtProxyAddr").Text = "127.0.0.1";
            Get<TextBox>(home, "txtProxyPort").Text = "3128";
            Click(home, "mnuSaveProxy_Click");
            home.Close();
            // Closing the form must have written the profile, the author name and the proxy
            // settings. This is read back here through moBlog.Load.
            moBlog saved = moBlog.Load();
            Assert.Equal("Author", saved.Profiles.Single().AuthorName);
            Assert.True(saved.IsProxy);
            Assert.Equal(3128, saved.ProxyPort);

            string text = File.ReadAllText(moBlog.DataFile);
            // Cutting the file to half its length breaks the XML. Load must then throw
            // InvalidOperationException instead of returning partial data.
            File.WriteAllText(moBlog.DataFile, text.Substring(0, text.Length / 2));
            Assert.Throws<InvalidOperationException>(() => moBlog.Load());
        }

        [Fact]
        public void GetBlogsFetchesTheBlogWithItsCategories()
        {
            frmHome home = StartWordpress();
            Blog blog = moBlog.Load().Profiles[0].Blogs.Single();
            Assert.Equal(blogURL + "/", blog.ServiceFeed);
            Assert.Contains(blog.Categories, c => c.description == "News");
            Assert.Equal("moBlog", frmHome.selectedBlog.ToString());
            home.Close();
        }

        [Fact]
        public void WrongPasswordIsAFaultAndKeepsTheBlogs()
        {
            frmHome home = StartWordpress();
            Profile profile = frmHome.selectedProfile;
            profile.Password = "wrong";
            // WordPress answers a bad login with an XML-RPC fault whose code is 403. The single
            // blog already fetched stays on the profile.
            XmlRpcFaultException fault = Assert.Throws<XmlRpcFaultException>(() => frmHome.moblogger.GetBlogs(ref profile));
            Assert.Equal(403, fault.FaultCode);
            Assert.Single(profile.Blogs);
            home.Close();
        }

        [Fact]
        public void WritingFormatsTheSelectionAndChecksCategories()
        {
            frmHome home = StartWordpress();
            frmPost form = OpenPost(home, false);
            TextBox body = Get<TextBox>(form, "txtBody");
            body.Text = "abc";
            // Select(1, 1) marks only the middle "b" of "abc", so only that letter is wrapped by
            // the bold tags.
            body.Select(1, 1);
            Click(form, "mnuBold_Click");
            Assert.Equal("a<b>b</b>c", body.Text);
            ListViewItem[] categories = Get<ListView>(form, "lvCategories").Items.Cast<ListViewItem>().ToArray();
            categories.First(i => i.Text == "News").Checked = true;
            // The categories field lists each checked name followed by a comma. Unchecking News
            // removes it, which leaves only "Tech News,".
            Assert.Equal("News,", Get<string>(form, "categories"));
            categories.First(i => i.Text == "Tech News").Checked = true;
            categories.First(i => i.Text == "News").Checked = false;
            Assert.Equal("Tech News,", Get<string>(form, "categories"));
            form.Close();
            home.Close();
        }

        [Fact]
        public void SavedPostsAndDraftsStayOnceWithTheirLastChange()
        {
            frmHome home = StartWordpress();
            frmPost form = OpenPost(home, false);
            Write(form, "Saved", "one", "");
            Get<ListView>(form, "lvCategories").Items.Cast<ListViewItem>().First(i => i.Text == "Tech News").Checked = true;
            // The same post is saved twice. The test later expects one copy of it, holding the
            // second body.
            Click(form, "mnuSave_Click");
            Write(form, "Saved", "two", "");
            Click(form, "mnuSave_Click");
            form.Close();
            frmPost draft = OpenPost(home, false);
            Write(draft, "Draft", "draft", "");
            Click(draft, "mnuSaveDraft_Click");
            draft.Close();
            home.Close();

            // A new frmHome is made without Start, so it reads the data file written when the last
            // one closed. The saved post comes first and the draft second.
            home = new frmHome();
            home.Show();
            Assert.Equal(new[] { "two", "draft" }, frmHome.selectedBlog.Posts.Select(p => p.Body));
            Assert.True(frmHome.selectedBlog.Posts[1].IsDraft);
            Get<ListBox>(home, "lbPosts").SelectedIndex = 0;
            form = OpenPost(home, true);
            Write(form, "Saved", "three", "");
            Click(form, "mnuSave_Click");
            form.Close();
            // The category checked before the first save is kept through later saves, even though
            // it is not checked again.
            Post saved = moBlog.Load().Profiles[0].Blogs[0].Posts[0];
            Assert.Equal("three", saved.Body);
            Assert.Equal("Tech News,", saved.Categories);

            Get<ListBox>(home, "lbPosts").SelectedIndex = 1;
            // Deleting the draft must leave only the saved post in the data file.
            Click(OpenPost(home, true), "mnuDeletePost_Click");
            Assert.Single(moBlog.Load().Profiles[0].Blogs[0].Posts);
            home.Close();
        }

        [Fact]
        public void PublishListEditAndDeleteOnWordpress()
        {
            frmHome home = StartWordpress();
            string image = Path.Combine(Path.GetTempPath(), "moBlog-test.jpg");
            // The content is a few bytes in a file with a .jpg name. The test checks only that the
            // file gets uploaded and linked.
            File.WriteAllBytes(image, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            string title = "Published " + Guid.NewGuid();
            frmPost form = OpenPost(home, false);
            Write(form, title, "look <#img>" + image + "<#img/>", "alpha, beta");
            Get<ListView>(form, "lvCategories").Items.Cast<ListViewItem>().First(i => i.Text == "Tech").Checked = true;
            // Saving before publishing puts a local copy in the data file. The assertion that
            // follows shows that publishing removes it again.
            Click(form, "mnuSave_Click");
            Click(form, "mnuPublish_Click");
            Assert.Empty(moBlog.Load().Profiles[0].Blogs[0].Posts);

            ListBox list = Get<ListBox>(home, "lbPosts");
            Click(home, "mnuPublishedPosts_Click");
            Post published = list.Items.Cast<Post>().Single(p => p.Title == title);
            // The local image path in the body must have been replaced with an http URL that
            // contains the file name.
            Assert.Matches("^look <img src='http://.*moBlog-test.*' />", published.Body);
            Assert.Contains("Tech,", published.Categories);
            Assert.Contains("alpha", published.Tags);

            list.SelectedItem = published;
            form = OpenPost(home, true);
            // Republishing the opened post with a new body must change the body of that same
            // published post.
            Write(form, title, "changed", "alpha");
            Click(form, "mnuPublish_Click");
            Click(home, "mnuPublishedPosts_Click");
            Assert.Equal("changed", list.Items.Cast<Post>().Single(p => p.Title == title).Body);

            list.SelectedItem = list.Items.Cast<Post>().Single(p => p.Title == title);
            Click(OpenPost(home, true), "mnuDeletePost_Click");
            Click(home, "mnuPublishedPosts_Click");
            Assert.DoesNotContain(list.Items.Cast<Post>(), p => p.Title == title);
            home.Close();
        }
    }
}
