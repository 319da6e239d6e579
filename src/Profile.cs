using System.Collections.Generic;
using Google.GData.Client;

namespace moBlog
{
    /// <summary>
    /// One blog account at a provider ("Blogger", "Wordpress", "Wordpress.com", "LiveSpaces") and
    /// the blogs fetched for it.
    /// </summary>
    public class Profile
    {
        private string _provider;
        private string _blogURL;
        private string _username;
        private string _password;
        private string _authorName;
        private string _email;
        private List<Blog> _blogs = new List<Blog>();

        public string Provider
        {
            get { return _provider; }
            set { _provider = value; }
        }
        public string BlogURL
        {
            get { return _blogURL; }
            set { _blogURL = value; }
        }
        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        public string AuthorName
        {
            get { return _authorName; }
            set { _authorName = value; }
        }
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
        public List<Blog> Blogs
        {
            get { return _blogs; }
            set { _blogs = value; }
        }

        /// <summary>
        /// Adds a Blogger blog from its entry in the blogs feed; its post link is the feed that
        /// posts are inserted into and read from.
        /// </summary>
        public void AddBlog(AtomEntry entry)
        {
            Blogs.Add(new Blog(entry.Links.FindService(BaseNameTable.ServicePost, AtomLink.ATOM_TYPE).HRef.Content, entry.Title.Text));
        }
        public void ClearBlogs()
        {
            Blogs.Clear();
        }
        public override string ToString()
        {
            return Provider + ": " + Username;
        }
    }
}
