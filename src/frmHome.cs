/*
 * Runs the main window: it loads the data file into the shared moblogger and fills the profile
 * list, and selection events then cascade from profile to blog to post list. The Posts menu and
 * the list open frmPost on a new or selected post, and when that form closes the data file is
 * saved and the lists are rebuilt. Profile and proxy edits are copied from the tab fields into
 * moblogger and saved at once. selectedProfile and selectedBlog hold the current choice that the
 * menu handlers pass on.
 */
using System;
using System.Windows.Forms;

namespace moBlog
{
    /// <summary>
    /// Main form: picks a profile and one of its blogs, lists the blog's saved or published posts,
    /// opens frmPost on a new or listed post, and edits the profiles and the proxy settings.
    /// </summary>
    public class frmHome : System.Windows.Forms.Form
    {
        /// <summary>
        /// The data file's contents, shared with frmPost and Blogger.
        /// </summary>
        public static moBlog moblogger;
        /// <summary>
        /// Set by the combo box handlers; null while there is no profile, while selectedBlog gets
        /// at least a blank Blog once the profile handler has run.
        /// </summary>
        public static Profile selectedProfile;
        public static Blog selectedBlog;

        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private MenuItem mnuPosts;
        private MenuItem mnuNewPost;
        private MenuItem mnuOpenPost;
        private MenuItem menuItem1;
        private MenuItem mnuSavedPosts;
        private MenuItem mnuPublishedPosts;
        private MenuItem mnuSettings;
        private MenuItem mnuGetBlogs;
        private MenuItem menuItem2;
        private MenuItem mnuAddProfile;
        private MenuItem mnuEditProfile;
        private MenuItem mnuSaveProxy;
        private TabControl tabControl;
        private TabPage tabBlogs;
        private TabPage tabProfile;
        private TabPage tabProxy;
        private Label lblProfile;
        private ComboBox cbProfiles;
        private Label lblBlog;
        private ComboBox cbBlogs;
        private Label lblPosts;
        private ListBox lbPosts;
        private Label lblProvider;
        private ComboBox cbProvider;
        private Label lblBlogURL;
        private TextBox txtBlogURL;
        private Label lblUsername;
        private TextBox txtUsername;
        private Label lblPassword;
        private TextBox txtPassword;
        private Label lblAuthorName;
        private TextBox txtAuthorName;
        private Label lblEmail;
        private TextBox txtEmail;
        private CheckBox chkProxy;
        private Label lblProxyAddr;
        private TextBox txtProxyAddr;
        private Label lblProxyPort;
        private TextBox txtProxyPort;
        private Label lblProxyUserName;
        private TextBox txtProxyUserName;
        private Label lblProxyPassword;
        private TextBox txtProxyPassword;
        private Label lblProxyDomain;
        private TextBox txtProxyDomain;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Saved Posts reuses cbBlogs_SelectedIndexChanged, and a double-click on the post list
        /// runs Open Post; posts are shown by Title, profiles by Profile.ToString, "Provider:
        /// Username".
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new MainMenu();
            this.mnuPosts = new MenuItem();
            this.mnuNewPost = new MenuItem();
            this.mnuOpenPost = new MenuItem();
            this.menuItem1 = new MenuItem();
            this.mnuSavedPosts = new MenuItem();
            this.mnuPublishedPosts = new MenuItem();
            this.mnuSettings = new MenuItem();
            this.mnuGetBlogs = new MenuItem();
            this.menuItem2 = new MenuItem();
            this.mnuAddProfile = new MenuItem();
            this.mnuEditProfile = new MenuItem();
            this.mnuSaveProxy = new MenuItem();
            this.tabControl = new TabControl();
            this.tabBlogs = new TabPage();
            this.tabProfile = new TabPage();
            this.tabProxy = new TabPage();
            this.lblProfile = new Label();
            this.cbProfiles = new ComboBox();
            this.lblBlog = new Label();
            this.cbBlogs = new ComboBox();
            this.lblPosts = new Label();
            this.lbPosts = new ListBox();
            this.lblProvider = new Label();
            this.cbProvider = new ComboBox();
            this.lblBlogURL = new Label();
            this.txtBlogURL = new TextBox();
            this.lblUsername = new Label();
            this.txtUsername = new TextBox();
            this.lblPassword = new Label();
            this.txtPassword = new TextBox();
            this.lblAuthorName = new Label();
            this.txtAuthorName = new TextBox();
            this.lblEmail = new Label();
            this.txtEmail = new TextBox();
            this.chkProxy = new CheckBox();
            this.lblProxyAddr = new Label();
            this.txtProxyAddr = new TextBox();
            this.lblProxyPort = new Label();
            this.txtProxyPort = new TextBox();
            this.lblProxyUserName = new Label();
            this.txtProxyUserName = new TextBox();
            this.lblProxyPassword = new Label();
            this.txtProxyPassword = new TextBox();
            this.lblProxyDomain = new Label();
            this.txtProxyDomain = new TextBox();
            this.tabControl.SuspendLayout();
            this.tabBlogs.SuspendLayout();
            this.tabProfile.SuspendLayout();
            this.tabProxy.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnuPosts);
            this.mainMenu1.MenuItems.Add(this.mnuSettings);
            // 
            // mnuPosts
            // 
            this.mnuPosts.MenuItems.Add(this.mnuNewPost);
            this.mnuPosts.MenuItems.Add(this.mnuOpenPost);
            this.mnuPosts.MenuItems.Add(this.menuItem1);
            this.mnuPosts.MenuItems.Add(this.mnuSavedPosts);
            this.mnuPosts.MenuItems.Add(this.mnuPublishedPosts);
            this.mnuPosts.Text = "Posts";
            // 
            // mnuNewPost
            // 
            this.mnuNewPost.Text = "New Post";
            this.mnuNewPost.Click += new System.EventHandler(this.mnuNewPost_Click);
            // 
            // mnuOpenPost
            // 
            this.mnuOpenPost.Text = "Open Post";
            this.mnuOpenPost.Click += new System.EventHandler(this.mnuOpenPost_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "-";
            // 
            // mnuSavedPosts
            // 
            this.mnuSavedPosts.Text = "Saved Posts";
            this.mnuSavedPosts.Click += new System.EventHandler(this.cbBlogs_SelectedIndexChanged);
            // 
            // mnuPublishedPosts
            // 
            this.mnuPublishedPosts.Text = "Published Posts";
            this.mnuPublishedPosts.Click += new System.EventHandler(this.mnuPublishedPosts_Click);
            // 
            // mnuSettings
            // 
            this.mnuSettings.MenuItems.Add(this.mnuGetBlogs);
            this.mnuSettings.MenuItems.Add(this.menuItem2);
            this.mnuSettings.MenuItems.Add(this.mnuAddProfile);
            this.mnuSettings.MenuItems.Add(this.mnuEditProfile);
            this.mnuSettings.MenuItems.Add(this.mnuSaveProxy);
            this.mnuSettings.Text = "Settings";
            // 
            // mnuGetBlogs
            // 
            this.mnuGetBlogs.Text = "Get Blogs";
            this.mnuGetBlogs.Click += new System.EventHandler(this.mnuGetBlogs_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "-";
            // 
            // mnuAddProfile
            // 
            this.mnuAddProfile.Text = "Add Profile";
            this.mnuAddProfile.Click += new System.EventHandler(this.mnuAddProfile_Click);
            // 
            // mnuEditProfile
            // 
            this.mnuEditProfile.Text = "Save Profile";
            this.mnuEditProfile.Click += new System.EventHandler(this.mnuEditProfile_Click);
            // 
            // mnuSaveProxy
            // 
            this.mnuSaveProxy.Text = "Save Proxy Settings";
            this.mnuSaveProxy.Click += new System.EventHandler(this.mnuSaveProxy_Click);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabBlogs);
            this.tabControl.Controls.Add(this.tabProfile);
            this.tabControl.Controls.Add(this.tabProxy);
            this.tabControl.Dock = DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(240, 268);
            this.tabControl.TabIndex = 0;
            // 
            // tabBlogs
            // 
            this.tabBlogs.Controls.Add(this.lbPosts);
            this.tabBlogs.Controls.Add(this.lblPosts);
            this.tabBlogs.Controls.Add(this.cbBlogs);
            this.tabBlogs.Controls.Add(this.lblBlog);
            this.tabBlogs.Controls.Add(this.cbProfiles);
            this.tabBlogs.Controls.Add(this.lblProfile);
            this.tabBlogs.Location = new System.Drawing.Point(0, 0);
            this.tabBlogs.Name = "tabBlogs";
            this.tabBlogs.Size = new System.Drawing.Size(240, 245);
            this.tabBlogs.Text = "Blogs";
            // 
            // lblProfile
            // 
            this.lblProfile.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblProfile.Location = new System.Drawing.Point(3, 4);
            this.lblProfile.Name = "lblProfile";
            this.lblProfile.Size = new System.Drawing.Size(100, 18);
            this.lblProfile.Text = "Profile";
            // 
            // cbProfiles
            // 
            this.cbProfiles.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.cbProfiles.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbProfiles.Location = new System.Drawing.Point(3, 22);
            this.cbProfiles.Name = "cbProfiles";
            this.cbProfiles.Size = new System.Drawing.Size(234, 22);
            this.cbProfiles.TabIndex = 1;
            this.cbProfiles.SelectedIndexChanged += new System.EventHandler(this.cbProfiles_SelectedIndexChanged);
            // 
            // lblBlog
            // 
            this.lblBlog.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblBlog.Location = new System.Drawing.Point(3, 50);
            this.lblBlog.Name = "lblBlog";
            this.lblBlog.Size = new System.Drawing.Size(100, 18);
            this.lblBlog.Text = "Blog";
            // 
            // cbBlogs
            // 
            this.cbBlogs.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.cbBlogs.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbBlogs.Location = new System.Drawing.Point(3, 68);
            this.cbBlogs.Name = "cbBlogs";
            this.cbBlogs.Size = new System.Drawing.Size(234, 22);
            this.cbBlogs.TabIndex = 2;
            this.cbBlogs.SelectedIndexChanged += new System.EventHandler(this.cbBlogs_SelectedIndexChanged);
            // 
            // lblPosts
            // 
            this.lblPosts.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblPosts.Location = new System.Drawing.Point(3, 96);
            this.lblPosts.Name = "lblPosts";
            this.lblPosts.Size = new System.Drawing.Size(100, 18);
            this.lblPosts.Text = "Posts";
            // 
            // lbPosts
            // 
            this.lbPosts.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right));
            this.lbPosts.DisplayMember = "Title";
            this.lbPosts.Location = new System.Drawing.Point(3, 114);
            this.lbPosts.Name = "lbPosts";
            this.lbPosts.Size = new System.Drawing.Size(234, 128);
            this.lbPosts.TabIndex = 3;
            this.lbPosts.DoubleClick += new System.EventHandler(this.mnuOpenPost_Click);
            // 
            // tabProfile
            // 
            this.tabProfile.Controls.Add(this.txtEmail);
            this.tabProfile.Controls.Add(this.lblEmail);
            this.tabProfile.Controls.Add(this.txtAuthorName);
            this.tabProfile.Controls.Add(this.lblAuthorName);
            this.tabProfile.Controls.Add(this.txtPassword);
            this.tabProfile.Controls.Add(this.lblPassword);
            this.tabProfile.Controls.Add(this.txtUsername);
            this.tabProfile.Controls.Add(this.lblUsername);
            this.tabProfile.Controls.Add(this.txtBlogURL);
            this.tabProfile.Controls.Add(this.lblBlogURL);
            this.tabProfile.Controls.Add(this.cbProvider);
            this.tabProfile.Controls.Add(this.lblProvider);
            this.tabProfile.Location = new System.Drawing.Point(0, 0);
            this.tabProfile.Name = "tabProfile";
            this.tabProfile.Size = new System.Drawing.Size(240, 245);
            this.tabProfile.Text = "Profile";
            // 
            // tabProxy
            // 
            this.tabProxy.Controls.Add(this.txtProxyDomain);
            this.tabProxy.Controls.Add(this.lblProxyDomain);
            this.tabProxy.Controls.Add(this.txtProxyPassword);
            this.tabProxy.Controls.Add(this.lblProxyPassword);
            this.tabProxy.Controls.Add(this.txtProxyUserName);
            this.tabProxy.Controls.Add(this.lblProxyUserName);
            this.tabProxy.Controls.Add(this.txtProxyPort);
            this.tabProxy.Controls.Add(this.lblProxyPort);
            this.tabProxy.Controls.Add(this.txtProxyAddr);
            this.tabProxy.Controls.Add(this.lblProxyAddr);
            this.tabProxy.Controls.Add(this.chkProxy);
            this.tabProxy.Location = new System.Drawing.Point(0, 0);
            this.tabProxy.Name = "tabProxy";
            this.tabProxy.Size = new System.Drawing.Size(240, 245);
            this.tabProxy.Text = "Proxy";
            // 
            // chkProxy
            // 
            this.chkProxy.Location = new System.Drawing.Point(3, 4);
            this.chkProxy.Name = "chkProxy";
            this.chkProxy.Size = new System.Drawing.Size(234, 20);
            this.chkProxy.Text = "Use a proxy";
            // 
            // lblProvider
            // 
            this.lblProvider.Location = new System.Drawing.Point(3, 7);
            this.lblProvider.Name = "lblProvider";
            this.lblProvider.Size = new System.Drawing.Size(77, 20);
            this.lblProvider.Text = "Provider";
            // 
            // cbProvider
            // 
            this.cbProvider.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.cbProvider.Location = new System.Drawing.Point(80, 4);
            this.cbProvider.Name = "cbProvider";
            this.cbProvider.Size = new System.Drawing.Size(157, 22);
            // 
            // lblBlogURL
            // 
            this.lblBlogURL.Location = new System.Drawing.Point(3, 35);
            this.lblBlogURL.Name = "lblBlogURL";
            this.lblBlogURL.Size = new System.Drawing.Size(77, 20);
            this.lblBlogURL.Text = "Blog URL";
            // 
            // txtBlogURL
            // 
            this.txtBlogURL.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.txtBlogURL.Location = new System.Drawing.Point(80, 32);
            this.txtBlogURL.Name = "txtBlogURL";
            this.txtBlogURL.Size = new System.Drawing.Size(157, 22);
            // 
            // lblUsername
            // 
            this.lblUsername.Location = new System.Drawing.Point(3, 63);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new System.Drawing.Size(77, 20);
            this.lblUsername.Text = "User name";
            // 
            // txtUsername
            // 
            this.txtUsername.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.txtUsername.Location = new System.Drawing.Point(80, 60);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(157, 22);
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(3, 91);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(77, 20);
            this.lblPassword.Text = "Password";
            // 
            // txtPassword
            // 
            this.txtPassword.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.txtPassword.Location = new System.Drawing.Point(80, 88);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(157, 22);
            // 
            // lblAuthorName
            // 
            this.lblAuthorName.Location = new System.Drawing.Point(3, 119);
            this.lblAuthorName.Name = "lblAuthorName";
            this.lblAuthorName.Size = new System.Drawing.Size(77, 20);
            this.lblAuthorName.Text = "Author";
            // 
            // txtAuthorName
            // 
            this.txtAuthorName.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.txtAuthorName.Location = new System.Drawing.Point(80, 116);
            this.txtAuthorName.Name = "txtAuthorName";
            this.txtAuthorName.Size = new System.Drawing.Size(157, 22);
            // 
            // lblEmail
            // 
            this.lblEmail.Location = new System.Drawing.Point(3, 147);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new System.Drawing.Size(77, 20);
            this.lblEmail.Text = "Email";
            // 
            // txtEmail
            // 
            this.txtEmail.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.txtEmail.Location = new System.Drawing.Point(80, 144);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Size = new System.Drawing.Size(157, 22);
            // 
            // lblProxyAddr
            // 
            this.lblProxyAddr.Location = new System.Drawing.Point(3, 35);
            this.lblProxyAddr.Name = "lblProxyAddr";
            this.lblProxyAddr.Size = new System.Drawing.Size(77, 20);
            this.lblProxyAddr.Text = "Address";
            // 
            // txtProxyAddr
            // 
            this.txtProxyAddr.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.txtProxyAddr.Location = new System.Drawing.Point(80, 32);
            this.txtProxyAddr.Name = "txtProxyAddr";
            this.txtProxyAddr.Size = new System.Drawing.Size(157, 22);
            // 
            // lblProxyPort
            // 
            this.lblProxyPort.Location = new System.Drawing.Point(3, 63);
            this.lblProxyPort.Name = "lblProxyPort";
            this.lblProxyPort.Size = new System.Drawing.Size(77, 20);
            this.lblProxyPort.Text = "Port";
            // 
            // txtProxyPort
            // 
            this.txtProxyPort.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.txtProxyPort.Location = new System.Drawing.Point(80, 60);
            this.txtProxyPort.Name = "txtProxyPort";
            this.txtProxyPort.Size = new System.Drawing.Size(157, 22);
            // 
            // lblProxyUserName
            // 
            this.lblProxyUserName.Location = new System.Drawing.Point(3, 91);
            this.lblProxyUserName.Name = "lblProxyUserName";
            this.lblProxyUserName.Size = new System.Drawing.Size(77, 20);
            this.lblProxyUserName.Text = "User name";
            // 
            // txtProxyUserName
            // 
            this.txtProxyUserName.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.txtProxyUserName.Location = new System.Drawing.Point(80, 88);
            this.txtProxyUserName.Name = "txtProxyUserName";
            this.txtProxyUserName.Size = new System.Drawing.Size(157, 22);
            // 
            // lblProxyPassword
            // 
            this.lblProxyPassword.Location = new System.Drawing.Point(3, 119);
            this.lblProxyPassword.Name = "lblProxyPassword";
            this.lblProxyPassword.Size = new System.Drawing.Size(77, 20);
            this.lblProxyPassword.Text = "Password";
            // 
            // txtProxyPassword
            // 
            this.txtProxyPassword.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.txtProxyPassword.Location = new System.Drawing.Point(80, 116);
            this.txtProxyPassword.Name = "txtProxyPassword";
            this.txtProxyPassword.Size = new System.Drawing.Size(157, 22);
            // 
            // lblProxyDomain
            // 
            this.lblProxyDomain.Location = new System.Drawing.Point(3, 147);
            this.lblProxyDomain.Name = "lblProxyDomain";
            this.lblProxyDomain.Size = new System.Drawing.Size(77, 20);
            this.lblProxyDomain.Text = "Domain";
            // 
            // txtProxyDomain
            // 
            this.txtProxyDomain.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.txtProxyDomain.Location = new System.Drawing.Point(80, 144);
            this.txtProxyDomain.Name = "txtProxyDomain";
            this.txtProxyDomain.Size = new System.Drawing.Size(157, 22);

            this.cbProvider.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbProvider.Items.AddRange(new object[] { "Blogger", "Wordpress", "Wordpress.com", "LiveSpaces" });
            this.txtPassword.PasswordChar = '*';
            this.txtProxyPassword.PasswordChar = '*';
            // 
            // frmHome
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.tabControl);
            this.Menu = this.mainMenu1;
            this.Name = "frmHome";
            this.Text = "moBlog";
            this.Load += new System.EventHandler(this.frmHome_Load);
            this.tabControl.ResumeLayout(false);
            this.tabBlogs.ResumeLayout(false);
            this.tabProfile.ResumeLayout(false);
            this.tabProxy.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public frmHome()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the data file and shows its proxy settings and profiles. A data file that cannot
        /// be read is left as it is: moBlog shows the error and closes.
        /// </summary>
        private void frmHome_Load(object sender, System.EventArgs e)
        {
            // On a load error Close is queued with BeginInvoke so it runs after Load returns, and
            // the return keeps the code below from reading a moblogger that was never set.
            try
            {
                moblogger = moBlog.Load();
            }
            catch (Exception ex)
            {
                MessageBox.Show(moBlog.DataFile + ": " + ex.Message, "Error");
                BeginInvoke(new MethodInvoker(Close));
                return;
            }
            chkProxy.Checked = moblogger.IsProxy;
            txtProxyAddr.Text = moblogger.ProxyAddr;
            txtProxyPort.Text = moblogger.ProxyPort.ToString();
            txtProxyUserName.Text = moblogger.ProxyUserName;
            txtProxyPassword.Text = moblogger.ProxyPassword;
            txtProxyDomain.Text = moblogger.ProxyDomain;
            FillProfiles();
        }

        /// <summary>
        /// Lists the profiles again from moblogger, keeping the selected position where it still
        /// stands; the profile's blogs and posts follow through the selection events.
        /// </summary>
        private void FillProfiles()
        {
            // Items.Clear drops the selection to -1, so setting a non-negative index below is a
            // change and runs cbProfiles_SelectedIndexChanged.
            int index = cbProfiles.SelectedIndex;
            cbProfiles.Items.Clear();
            cbProfiles.Items.AddRange(moblogger.Profiles.ToArray());
            // Example: with nothing selected (-1) the first profile is picked; index 4 in a list
            // cut to 3 items picks 2.
            cbProfiles.SelectedIndex = Math.Min(Math.Max(index, 0), cbProfiles.Items.Count - 1);
            // An empty list leaves the index at -1, so the handler is called directly to reset the
            // blog and post lists.
            if (cbProfiles.Items.Count == 0)
                cbProfiles_SelectedIndexChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows the selected profile and lists its blogs; a profile with no blogs lists a blank
        /// Blog, shown as "No Blog".
        /// </summary>
        private void cbProfiles_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            selectedProfile = (Profile)cbProfiles.SelectedItem;
            // The blog position carries over with the same clamp: the second blog stays selected
            // if the new profile has one, else its last blog is picked.
            int index = cbBlogs.SelectedIndex;
            cbBlogs.Items.Clear();
            if (selectedProfile != null)
            {
                cbProvider.Text = selectedProfile.Provider;
                txtBlogURL.Text = selectedProfile.BlogURL;
                txtUsername.Text = selectedProfile.Username;
                txtPassword.Text = selectedProfile.Password;
                txtAuthorName.Text = selectedProfile.AuthorName;
                txtEmail.Text = selectedProfile.Email;
                cbBlogs.Items.AddRange(selectedProfile.Blogs.ToArray());
            }
            // The blank Blog keeps the index set next at 0 or more, so
            // cbBlogs_SelectedIndexChanged always gets a Blog.
            if (cbBlogs.Items.Count == 0)
                cbBlogs.Items.Add(new Blog());
            cbBlogs.SelectedIndex = Math.Min(Math.Max(index, 0), cbBlogs.Items.Count - 1);
        }

        /// <summary>
        /// Selects the blog and lists its saved posts.
        /// </summary>
        private void cbBlogs_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Also runs from Saved Posts with the menu item as sender; it reads only cbBlogs, so
            // the result matches a reselection.
            selectedBlog = (Blog)cbBlogs.SelectedItem;
            lbPosts.Items.Clear();
            lbPosts.Items.AddRange(selectedBlog.Posts.ToArray());
        }

        private void mnuPublishedPosts_Click(object sender, System.EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // Cleared before the call, so on failure the list stays empty; otherwise it shows
                // the returned posts until a blog selection or Saved Posts lists the saved ones
                // again.
                lbPosts.Items.Clear();
                lbPosts.Items.AddRange(moblogger.GetPublishedPosts(ref selectedProfile, ref selectedBlog).ToArray());
            }
            catch (Exception)
            {
                MessageBox.Show("Could not get the published posts", "Error");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void mnuNewPost_Click(object sender, System.EventArgs e)
        {
            if (selectedProfile != null)
                ShowPost(new frmPost());
        }

        private void mnuOpenPost_Click(object sender, System.EventArgs e)
        {
            if (lbPosts.SelectedItem != null)
                ShowPost(new frmPost((Post)lbPosts.SelectedItem));
        }

        /// <summary>
        /// Shows a post form. frmPost removes posts without saving when it publishes or deletes, so
        /// when it closes the data file is saved and the lists are filled again.
        /// </summary>
        private void ShowPost(frmPost form)
        {
            // Show does not block, so the main form stays usable while the post form is open.
            form.Closed += new System.EventHandler(this.frmPost_Closed);
            form.Show();
        }

        private void frmPost_Closed(object sender, System.EventArgs e)
        {
            SaveSettings();
        }

        private void mnuGetBlogs_Click(object sender, System.EventArgs e)
        {
            if (selectedProfile == null)
                return;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // If GetBlogs throws, Save is skipped, yet FillProfiles below still runs so the
                // lists show the profile as it now stands.
                moblogger.GetBlogs(ref selectedProfile);
                moblogger.Save();
            }
            catch (Exception)
            {
                MessageBox.Show("Could not get the blogs", "Error");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            FillProfiles();
        }

        /// <summary>
        /// Copies the Profile tab's fields into the profile.
        /// </summary>
        private void ReadProfile(Profile profile)
        {
            profile.Provider = cbProvider.Text;
            profile.BlogURL = txtBlogURL.Text;
            profile.Username = txtUsername.Text;
            profile.Password = txtPassword.Text;
            profile.AuthorName = txtAuthorName.Text;
            profile.Email = txtEmail.Text;
        }

        private void mnuAddProfile_Click(object sender, System.EventArgs e)
        {
            // All fields come from the Profile tab; after the save refills the list, the last
            // entry is selected, which runs the profile handler.
            Profile profile = new Profile();
            ReadProfile(profile);
            moblogger.AddProfile(profile);
            SaveSettings();
            cbProfiles.SelectedIndex = cbProfiles.Items.Count - 1;
        }

        private void mnuEditProfile_Click(object sender, System.EventArgs e)
        {
            if (selectedProfile == null)
                return;
            // The list items are references from moblogger.Profiles, so the fields are written
            // into the same object the data file holds.
            ReadProfile(selectedProfile);
            moblogger.EditProfile(selectedProfile);
            SaveSettings();
        }

        private void mnuSaveProxy_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Parsed first so a port such as "80a" stops before any other proxy setting
                // changes; "8080" sets 8080.
                moblogger.ProxyPort = int.Parse(txtProxyPort.Text);
            }
            catch (FormatException)
            {
                MessageBox.Show("The port must be a number", "Error");
                return;
            }
            moblogger.IsProxy = chkProxy.Checked;
            moblogger.ProxyAddr = txtProxyAddr.Text;
            moblogger.ProxyUserName = txtProxyUserName.Text;
            moblogger.ProxyPassword = txtProxyPassword.Text;
            moblogger.ProxyDomain = txtProxyDomain.Text;
            SaveSettings();
        }

        /// <summary>
        /// Saves the data file and lists the profiles again.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                // FillProfiles runs even when the save fails, so the lists match the data in
                // memory.
                moblogger.Save();
            }
            catch (Exception)
            {
                MessageBox.Show("There was an error. ", "Error");
            }
            FillProfiles();
        }
    }
}
