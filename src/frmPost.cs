/*
 * Edits one blog post in a three-tab form: header fields (title, tags, checked categories), a raw
 * HTML body and a browser preview. It reads and writes the static frmHome.selectedBlog,
 * frmHome.selectedProfile and frmHome.moblogger, so those must be set before the form loads. Save,
 * draft and publish first copy the controls into selectedPost through CreatePost, which creates
 * the Post when the form was opened empty. Saving keeps the post in the local blog list and writes
 * the data file, while publishing sends it through the profile's provider and then drops the local
 * copy. Categories travel as a comma-terminated string built by the check-box handler.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using moBlog.MetaWeblog2;
using CookComputing.XmlRpc;
using Google.GData.Client;



namespace moBlog
{
    /// <summary>
    /// Form for writing, saving, publishing and deleting a post.
    /// </summary>
    public class frmPost : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private TabControl tabControl;
        private TabPage tabHeader;
        private TabPage tabBody;
        private Label Label1;
        private TextBox txtTitle;
        private TextBox txtTags;
        private Label label2;
        private TextBox txtBody;
        private MenuItem mnuSaveOptions;
        private MenuItem mnuPostOptions;
        private MenuItem mnuSave;
        private MenuItem mnuSaveDraft;
        private MenuItem mnuDeletePost;
        private Label lblCategories;
        private ListView lvCategories;
        private MenuItem menuItem1;
        private MenuItem mnuPublish;
        private OpenFileDialog openFileDialog1;
        private MenuItem mnuInsertImage;
        private TabPage tabPreview;
        private MenuItem menuItem5;
        private MenuItem mnuBold;
        private MenuItem mnuItalics;
        private MenuItem mnuUnderline;
        private WebBrowser brwPreview;
        /// <summary>
        /// Null for a new post until CreatePost creates one; since CreatePost takes it by ref, this
        /// field then holds that same Post for every later save.
        /// </summary>
        private Post selectedPost;
        private string postId;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the two menus and the Header, Body and Preview tabs and wires every handler; the
        /// order the tabs are added makes Preview index 2, which tabControl_SelectedIndexChanged
        /// relies on.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new MainMenu();
            this.mnuSaveOptions = new MenuItem();
            this.mnuSave = new MenuItem();
            this.mnuSaveDraft = new MenuItem();
            this.mnuDeletePost = new MenuItem();
            this.menuItem1 = new MenuItem();
            this.mnuPublish = new MenuItem();
            this.mnuPostOptions = new MenuItem();
            this.mnuInsertImage = new MenuItem();
            this.menuItem5 = new MenuItem();
            this.mnuBold = new MenuItem();
            this.mnuItalics = new MenuItem();
            this.mnuUnderline = new MenuItem();
            this.tabControl = new TabControl();
            this.tabHeader = new TabPage();
            this.lvCategories = new ListView();
            this.txtTags = new TextBox();
            this.label2 = new Label();
            this.txtTitle = new TextBox();
            this.Label1 = new Label();
            this.lblCategories = new Label();
            this.tabBody = new TabPage();
            this.txtBody = new TextBox();
            this.tabPreview = new TabPage();
            this.brwPreview = new WebBrowser();
            this.openFileDialog1 = new OpenFileDialog();
            this.tabControl.SuspendLayout();
            this.tabHeader.SuspendLayout();
            this.tabBody.SuspendLayout();
            this.tabPreview.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnuSaveOptions);
            this.mainMenu1.MenuItems.Add(this.mnuPostOptions);
            // 
            // mnuSaveOptions
            // 
            this.mnuSaveOptions.MenuItems.Add(this.mnuSave);
            this.mnuSaveOptions.MenuItems.Add(this.mnuSaveDraft);
            this.mnuSaveOptions.MenuItems.Add(this.mnuDeletePost);
            this.mnuSaveOptions.MenuItems.Add(this.menuItem1);
            this.mnuSaveOptions.MenuItems.Add(this.mnuPublish);
            this.mnuSaveOptions.Text = "Save Options";
            // 
            // mnuSave
            // 
            this.mnuSave.Text = "Save";
            this.mnuSave.Click += new System.EventHandler(this.mnuSave_Click);
            // 
            // mnuSaveDraft
            // 
            this.mnuSaveDraft.Text = "Save as Draft";
            this.mnuSaveDraft.Click += new System.EventHandler(this.mnuSaveDraft_Click);
            // 
            // mnuDeletePost
            // 
            this.mnuDeletePost.Text = "Delete";
            this.mnuDeletePost.Click += new System.EventHandler(this.mnuDeletePost_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "-";
            // 
            // mnuPublish
            // 
            this.mnuPublish.Text = "Publish";
            this.mnuPublish.Click += new System.EventHandler(this.mnuPublish_Click);
            // 
            // mnuPostOptions
            // 
            this.mnuPostOptions.MenuItems.Add(this.mnuInsertImage);
            this.mnuPostOptions.MenuItems.Add(this.menuItem5);
            this.mnuPostOptions.MenuItems.Add(this.mnuBold);
            this.mnuPostOptions.MenuItems.Add(this.mnuItalics);
            this.mnuPostOptions.MenuItems.Add(this.mnuUnderline);
            this.mnuPostOptions.Text = "Edit Options";
            // 
            // mnuInsertImage
            // 
            this.mnuInsertImage.Text = "Insert Image";
            this.mnuInsertImage.Click += new System.EventHandler(this.mnuInsertImage_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Text = "-";
            // 
            // mnuBold
            // 
            this.mnuBold.Text = "Bold";
            this.mnuBold.Click += new System.EventHandler(this.mnuBold_Click);
            // 
            // mnuItalics
            // 
            this.mnuItalics.Text = "Italics";
            this.mnuItalics.Click += new System.EventHandler(this.mnuItalics_Click);
            // 
            // mnuUnderline
            // 
            this.mnuUnderline.Text = "Underline";
            this.mnuUnderline.Click += new System.EventHandler(this.mnuUnderline_Click);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabHeader);
            this.tabControl.Controls.Add(this.tabBody);
            this.tabControl.Controls.Add(this.tabPreview);
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(240, 268);
            this.tabControl.TabIndex = 0;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // tabHeader
            // 
            this.tabHeader.Controls.Add(this.lvCategories);
            this.tabHeader.Controls.Add(this.txtTags);
            this.tabHeader.Controls.Add(this.label2);
            this.tabHeader.Controls.Add(this.txtTitle);
            this.tabHeader.Controls.Add(this.Label1);
            this.tabHeader.Controls.Add(this.lblCategories);
            this.tabHeader.Location = new System.Drawing.Point(0, 0);
            this.tabHeader.Name = "tabHeader";
            this.tabHeader.Size = new System.Drawing.Size(240, 245);
            this.tabHeader.Text = "Header";
            // 
            // lvCategories
            // 
            this.lvCategories.Activation = ItemActivation.OneClick;
            this.lvCategories.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.lvCategories.CheckBoxes = true;
            this.lvCategories.FullRowSelect = true;
            this.lvCategories.Location = new System.Drawing.Point(3, 127);
            this.lvCategories.Name = "lvCategories";
            this.lvCategories.Size = new System.Drawing.Size(234, 118);
            this.lvCategories.TabIndex = 3;
            this.lvCategories.View = View.List;
            this.lvCategories.ItemCheck += new ItemCheckEventHandler(this.lvCategories_ItemCheck);
            // 
            // txtTags
            // 
            this.txtTags.AcceptsTab = true;
            this.txtTags.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.txtTags.Location = new System.Drawing.Point(3, 70);
            this.txtTags.Multiline = true;
            this.txtTags.Name = "txtTags";
            this.txtTags.Size = new System.Drawing.Size(234, 37);
            this.txtTags.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(3, 55);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 20);
            this.label2.Text = "Tags";
            // 
            // txtTitle
            // 
            this.txtTitle.AcceptsTab = true;
            this.txtTitle.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.txtTitle.Location = new System.Drawing.Point(3, 19);
            this.txtTitle.Multiline = true;
            this.txtTitle.Name = "txtTitle";
            this.txtTitle.Size = new System.Drawing.Size(234, 33);
            this.txtTitle.TabIndex = 1;
            // 
            // Label1
            // 
            this.Label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.Label1.Location = new System.Drawing.Point(3, 4);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(100, 20);
            this.Label1.Text = "Title";
            // 
            // lblCategories
            // 
            this.lblCategories.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblCategories.Location = new System.Drawing.Point(3, 110);
            this.lblCategories.Name = "lblCategories";
            this.lblCategories.Size = new System.Drawing.Size(100, 20);
            this.lblCategories.Text = "Categories";
            // 
            // tabBody
            // 
            this.tabBody.Controls.Add(this.txtBody);
            this.tabBody.Location = new System.Drawing.Point(0, 0);
            this.tabBody.Name = "tabBody";
            this.tabBody.Size = new System.Drawing.Size(240, 245);
            this.tabBody.Text = "Body";
            // 
            // txtBody
            // 
            this.txtBody.AcceptsReturn = true;
            this.txtBody.AcceptsTab = true;
            this.txtBody.Dock = DockStyle.Fill;
            this.txtBody.Location = new System.Drawing.Point(0, 0);
            this.txtBody.Multiline = true;
            this.txtBody.Name = "txtBody";
            this.txtBody.ScrollBars = ScrollBars.Vertical;
            this.txtBody.Size = new System.Drawing.Size(240, 245);
            this.txtBody.TabIndex = 0;
            // 
            // tabPreview
            // 
            this.tabPreview.Controls.Add(this.brwPreview);
            this.tabPreview.Location = new System.Drawing.Point(0, 0);
            this.tabPreview.Name = "tabPreview";
            this.tabPreview.Size = new System.Drawing.Size(232, 242);
            this.tabPreview.Text = "Preview";
            // 
            // brwPreview
            // 
            this.brwPreview.Dock = DockStyle.Fill;
            this.brwPreview.Location = new System.Drawing.Point(0, 0);
            this.brwPreview.Name = "brwPreview";
            this.brwPreview.Size = new System.Drawing.Size(232, 242);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // frmPost
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.tabControl);
            this.Menu = this.mainMenu1;
            this.Name = "frmPost";
            this.Text = "moBlog";
            this.Load += new System.EventHandler(this.frmPost_Load);
            this.tabControl.ResumeLayout(false);
            this.tabHeader.ResumeLayout(false);
            this.tabBody.ResumeLayout(false);
            this.tabPreview.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Used for a new post; selectedPost stays null until the first save or publish.
        /// </summary>
        public frmPost()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens an existing post for editing; its fields reach the controls in frmPost_Load, not
        /// here.
        /// </summary>
        public frmPost(Post post)
        {
            InitializeComponent();
            selectedPost = post;
        }

        private void frmPost_Load(object sender, System.EventArgs e)
        {
            
                if (selectedPost != null)
                {
                    txtTitle.Text = selectedPost.Title;
                    txtBody.Text = selectedPost.Body;
                    txtTags.Text = selectedPost.Tags; 
                }

 
                // A blog with no category list hides both the list and its label.
                if (frmHome.selectedBlog.Categories != null)
                {
                    ListViewItem itemToAdd;
                    foreach (Category cat in frmHome.selectedBlog.Categories)
                    {
                        itemToAdd = new ListViewItem(cat.description);
                        lvCategories.Items.Add(itemToAdd);
                        // A category is checked when its description is one of the names in the
                        // stored comma-terminated category string.
                        if (selectedPost != null && selectedPost.Categories != null && ("," + selectedPost.Categories).IndexOf("," + cat.description + ",") >= 0)
                        {
                            // Example: a stored "News,Tech," becomes ",News,Tech,", which contains
                            // ",Tech,", so Tech is checked; a category "Te" would not match
                            // because of the surrounding commas.
                            itemToAdd.Checked = true; 
                        }
                    }
                    lvCategories.Visible = true;
                    lblCategories.Visible = true;
                }
                else
                {
                    lvCategories.Visible = false;
                    lblCategories.Visible = false;
                }

                #region Set the proper visibility of different controls


                // Providers not named here keep the designer's enabled tags box and image menu
                // item; only LiveSpaces turns both off.
                switch (frmHome.selectedProfile.Provider)
                {
                    case "Blogger":
                        txtTags.Enabled = true;
                        mnuInsertImage.Enabled = true;
                        break;
                    case "LiveSpaces":
                        txtTags.Enabled = false;
                        mnuInsertImage.Enabled = false;
                        break;
                    case "Wordpress.com":
                    case "Wordpress":
                        txtTags.Enabled = true;
                        mnuInsertImage.Enabled = true;
                        break;
                }
                #endregion
        }

        /// <summary>
        /// Creates the post based on the params. Returns true if no errors else false
        /// </summary>
        /// <param name="post"></param>
        /// <param name="isDraft"></param>
        /// <returns></returns>
        bool CreatePost(ref Post post, bool isDraft)
        {
            try
            {
                // A null post is replaced through the ref parameter, so the caller's field then
                // points at the new Post.
                if (post == null)
                    post = new Post(); 
                post.Title = txtTitle.Text;
                post.Body = txtBody.Text;
                post.Tags = txtTags.Text;
                // Categories comes from the string kept by lvCategories_ItemCheck, not from the
                // post's earlier value.
                post.Categories = categories;
                // CreatedDate is reset to the current time on every save, draft or publish.
                post.CreatedDate = DateTime.Now;
                post.IsDraft = isDraft;
                return true; 
            }
            catch (Exception ae)
            {
                MessageBox.Show( ae.Message);  
                return false; 
            }
        }


        private void mnuSave_Click(object sender, System.EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                CreatePost(ref selectedPost, false);
                // The Contains check keeps a second save of the same Post from adding it to the
                // blog twice.
                if (!frmHome.selectedBlog.Posts.Contains(selectedPost))
                    frmHome.selectedBlog.AddPost(selectedPost);
                // Save writes the whole moBlog object to the data file, not only this post.
                frmHome.moblogger.Save();
            }
            catch (Exception)
            {
                MessageBox.Show("There was an error. ", "Error");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            
        }

		private void mnuPublish_Click(object sender, System.EventArgs e)
		{
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                CreatePost(ref selectedPost, false);
                // If publishing throws, the catch shows an error and the form stays open with the
                // local post still in the blog.
                frmHome.moblogger.PublishPost(ref frmHome.selectedProfile, ref frmHome.selectedBlog, selectedPost);
                // After a successful publish the local copy leaves the blog's post list; Save is
                // not called here.
                if (selectedPost != null) frmHome.selectedBlog.DeletePost(selectedPost);
                this.Close(); 
            }
            catch (Exception)
            {
                MessageBox.Show("There was an error. ", "Error");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
		
		}

        /// <summary>
        /// Same steps as mnuSave_Click except the post is flagged as a draft.
        /// </summary>
        private void mnuSaveDraft_Click(object sender, System.EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                CreatePost(ref selectedPost, true);
                if (!frmHome.selectedBlog.Posts.Contains(selectedPost))
                    frmHome.selectedBlog.AddPost(selectedPost);
                frmHome.moblogger.Save();
            }
            catch (Exception)
            {
                MessageBox.Show("There was an error. ", "Error");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }       
        }

        private void mnuDeletePost_Click(object sender, System.EventArgs e)
        {
            // With no post selected this item does nothing and the form stays open.
            if (selectedPost != null)
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    // A post without a PostId exists only locally, so only the local list entry is
                    // removed.
                    if (selectedPost.PostId != null)
                        frmHome.moblogger.DeletePost(ref frmHome.selectedProfile, ref frmHome.selectedBlog, ref selectedPost);
                    frmHome.selectedBlog.DeletePost(selectedPost); 
                }
                catch (Exception)
                {
                    MessageBox.Show("Could not delete the post", "Error");
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
                // The form closes whether or not the delete succeeded.
                this.Close(); 
            }
        }

        /// <summary>
        /// Names of the checked categories, each followed by a comma, such as "News,Tech,"; empty
        /// when nothing is checked.
        /// </summary>
        private string categories = string.Empty;
        private void lvCategories_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            // ItemCheck reports the new state before it is applied. Unchecking Tech from
            // "News,Tech,": ",News,Tech," has ",Tech," replaced by ",", giving ",News,", and
            // Substring(1) leaves "News,".
            if (e.NewValue == System.Windows.Forms.CheckState.Checked)
            {
                categories = categories + lvCategories.Items[e.Index].Text + ",";
            }
            else
                categories = ("," + categories).Replace("," + lvCategories.Items[e.Index].Text + ",", ",").Substring(1);
        }

        private void mnuInsertImage_Click(object sender, System.EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // The chosen file path is placed between <#img> and <#img/> at the caret; nothing
                // here uploads the file.
                txtBody.Text = txtBody.Text.Insert(txtBody.SelectionStart, "<#img>" + openFileDialog1.FileName + "<#img/>");
            }
        }

        private void mnuBold_Click(object sender, System.EventArgs e)
        {
            if (txtBody.SelectedText.Length > 0)
            {
                // The closing tag goes in first, at the end of the selection, so SelectionStart
                // still marks where the opening tag belongs. Selecting "world" in "hello world"
                // (start 6, length 5) gives "hello world</b>" and then "hello <b>world</b>".
                string newText = txtBody.Text.Insert(txtBody.SelectionStart + txtBody.SelectionLength, "</b>");
                txtBody.Text = newText.Insert(txtBody.SelectionStart, "<b>");
            }
        }

        private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Index 2 is the Preview tab; the body is handed to the browser as HTML each time that
            // tab is opened, so it shows the latest edits.
            if (tabControl.SelectedIndex == 2)
            {
                brwPreview.DocumentText = this.txtBody.Text; 
            }
        }

        /// <summary>
        /// Same two-step insertion as mnuBold_Click, with &lt;i&gt; tags.
        /// </summary>
        private void mnuItalics_Click(object sender, System.EventArgs e)
        {
            if (txtBody.SelectedText.Length > 0)
            {
                string newText = txtBody.Text.Insert(txtBody.SelectionStart + txtBody.SelectionLength, "</i>");
                txtBody.Text = newText.Insert(txtBody.SelectionStart, "<i>");
            }
        }

        /// <summary>
        /// Same two-step insertion as mnuBold_Click, with &lt;u&gt; tags.
        /// </summary>
        private void mnuUnderline_Click(object sender, System.EventArgs e)
        {
            if (txtBody.SelectedText.Length > 0)
            {
                string newText = txtBody.Text.Insert(txtBody.SelectionStart + txtBody.SelectionLength, "</u>");
                txtBody.Text = newText.Insert(txtBody.SelectionStart, "<u>");
            }
        }



    }
}
