/*
 * Publishes posts to Blogger through GData Atom feeds and stores their images in a Picasa album,
 * using XML-RPC shaped structs and a Blog holder for local state. A Blogger instance builds its
 * proxy once from frmHome.moblogger, and each public method then creates its own service, attaches
 * that proxy and the profile's credentials, and queries or writes feeds. PostToBlogger calls
 * UploadImage for each image marker in the body before sending the entry. GetBloggerBlogs fills a
 * Profile with the account's blogs, and GetPublishedPosts maps feed entries back into Post
 * objects, whose PostId later drives updates and DeletePost.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using CookComputing.XmlRpc;
using Google.GData.Client;
using Google.GData.Photos;

namespace moBlog
{
    public class Blogger
    {
        /// <summary>
        /// Stays null when proxy use is off, and that null is what every method assigns to its
        /// request factory.
        /// </summary>
        private System.Net.WebProxy proxy;
        public Blogger()
        {
            // Settings are copied into the WebProxy here, so a later change to frmHome.moblogger
            // does not reach a Blogger that already exists.
            if(frmHome.moblogger.IsProxy)
            {
                proxy = new System.Net.WebProxy(frmHome.moblogger.ProxyAddr, frmHome.moblogger.ProxyPort);
                proxy.BypassProxyOnLocal = true;
                // If any one of the three fields is non-empty, explicit credentials are built with
                // all three, even if the other two are empty; only when all are empty are the
                // process's default credentials used.
                if (frmHome.moblogger.ProxyUserName != "" || frmHome.moblogger.ProxyPassword != "" || frmHome.moblogger.ProxyDomain != "")
                {
                    NetworkCredential c = new NetworkCredential();
                    c.UserName = frmHome.moblogger.ProxyUserName;
                    c.Password = frmHome.moblogger.ProxyPassword;
                    c.Domain = frmHome.moblogger.ProxyDomain;
                    proxy.Credentials = c;
                }
                else
                    proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
            }

        }

        /// <summary>
        /// Does nothing unless the profile has a username. The caller's Post is changed in place:
        /// its Body comes back with image markers replaced by img tags that point at the uploaded
        /// files.
        /// </summary>
        public void PostToBlogger(ref Profile prof,ref Blog blog,Post post)
        {
            try
            {
                if (prof.Username != null && prof.Username.Length > 0){
                    AtomEntry entry = new AtomEntry();
                    FeedQuery query = new FeedQuery();
                    Service service = new Service("blogger", "DrataRa-moBlog-01");

                    service.Credentials = new GDataCredentials(prof.Username, prof.Password);
                    GDataRequestFactory requestFactory = (GDataRequestFactory)service.RequestFactory;
                    requestFactory.Proxy=proxy;
                    
                    // An existing post is fetched by its PostId URI, and the first entry of that
                    // result is edited and sent back with Update; otherwise the fresh AtomEntry is
                    // inserted.
                    if (post.PostId != null)
                    {
                        query = new FeedQuery(post.PostId);
                        AtomFeed feed = service.Query(query);

                        entry = feed.Entries[0];
                    }
                    int startIndx = 0;
                    string file=string.Empty;
                    // Each pass swaps the first marker pair for an img tag, so the next search
                    // finds the next pair. For "a<#img>C:\p.jpg<#img/>b" the opening marker is at
                    // 1, startIndx becomes 7 (past the 6-character marker), the closing marker is
                    // at 15, and the path length is 8. An opening marker with no closing one after
                    // it stays as text.
                    while (post.Body.IndexOf("<#img>",startIndx) >= 0)
                    {
                        startIndx = post.Body.IndexOf("<#img>",startIndx) + 6;
                        int endIndex = post.Body.IndexOf("<#img/>", startIndx) - startIndx;
                        if (endIndex < 0)
                            break;
                        file = post.Body.Substring(startIndx,endIndex);
                        // Replace swaps every copy of this exact marker pair, so a path that
                        // appears twice is uploaded once and both copies get the same URL.
                        // UploadImage's returned entry supplies the URL.
                        post.Body = post.Body.Replace("<#img>" + file + "<#img/>","<img src='"+ UploadImage(prof,blog, file).Content.AbsoluteUri+"' />");
                    }
                    entry.Id = new AtomId(post.PostId);
                    entry.Content.Content = post.Body;
                    entry.Title.Text = post.Title;
                    // Marks the content as xhtml so the body, including the new img tags, is sent
                    // as markup.
                    entry.Content.Type = "xhtml";

                    AtomPerson author = new AtomPerson();
                    // The person is added before its fields are filled, which works because the
                    // list holds the same object. On an update the fetched authors stay and this
                    // one is appended.
                    entry.Authors.Add(author);
                    author.Name = prof.AuthorName;
                    author.Email = prof.Email;
                    if (post.Tags != "")
                    {
                        // Tags are split on commas only, so spaces around a tag stay part of its
                        // term; the empty entry after a trailing comma is skipped.
                        string[] tgs = post.Tags.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string tg in tgs)
                        {
                            AtomCategory cat = new AtomCategory(tg);
                            // Every tag carries Blogger's category scheme, which is how the
                            // entry's categories are read as labels.
                            cat.Scheme = new AtomUri("http://www.blogger.com/atom/ns#");
                            entry.Categories.Add(cat);
                        }
                    }

                    // A null PostId is what separates a new post (Insert into the blog's service
                    // feed) from an edit.
                    if (post.PostId == null)
                    {
                        service.Insert(new Uri(blog.ServiceFeed), entry);
                    }
                    else
                    {
                        service.Update(entry);
                    }
                    query = null;
                    service = null;
                }
         
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Replaces the profile's blog list with the account's blogs. ClearBlogs runs only after
        /// the first query returns, so a failed request leaves the old list in place. Pages are
        /// followed through NextChunk until there is no next link or a page comes back empty.
        /// </summary>
        public void GetBloggerBlogs(ref Profile prof)
        {
            try
            {
               
                    if (prof.Username != null && prof.Username.Length > 0)
                    {
                        FeedQuery query = new FeedQuery("http://www.blogger.com/feeds/default/blogs");
                        Service feedService = new Service("blogger", "DrataRa-moBlog-01");
                        GDataRequestFactory requestFactory = (GDataRequestFactory)feedService.RequestFactory;
                        requestFactory.Proxy = proxy;
                        feedService.setUserCredentials(prof.Username, prof.Password);
                        AtomFeed feed = feedService.Query(query);
                        prof.ClearBlogs();
                        while (feed != null && feed.Entries.Count > 0)
                        {


                            foreach (AtomEntry entry in feed.Entries)
                            {
                                prof.AddBlog(entry);

                            }
                            if (feed.NextChunk != null)
                            {
                                query = new FeedQuery(feed.NextChunk);

                                feed = feedService.Query(query);
                            }
                            else
                                feed=null;
                        }
                    }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Returns the uploaded photo entry, or null when the profile has no username. The first
        /// album titled "moBlog" is reused; if none is found, a public album with commenting off is
        /// created in the queried album feed.
        /// </summary>
        public PicasaEntry UploadImage(Profile prof,Blog blog, string file)
        {
            try
            {
                if (prof.Username != null && prof.Username.Length > 0)
                {
                    PicasaService service = new PicasaService("DrataRa-moBlog-01");
                    
                    service.setUserCredentials(prof.Username, prof.Password);
                    GDataRequestFactory requestFactory = (GDataRequestFactory)service.RequestFactory;
                    requestFactory.Proxy = proxy;
                    bool isAlbumFound = false;
                    PicasaEntry album = null;
                    AlbumQuery query = new AlbumQuery(PicasaQuery.CreatePicasaUri(prof.Username));

                    PicasaFeed feed = service.Query(query);

                    if (feed != null && feed.Entries.Count > 0)
                    {
                        foreach (PicasaEntry entry in feed.Entries)
                        {
                            if (entry.Title.Text == "moBlog")
                            {
                                album = entry;
                                isAlbumFound = true;

                                break;
                            }

                        }
                    }
                    if (!isAlbumFound)
                    {
                        AlbumEntry newAlbum = new AlbumEntry();
                        AlbumAccessor a = new AlbumAccessor(newAlbum);
                        newAlbum.Title.Text = "moBlog";

                        a.Access = "public";
                        a.CommentingEnabled = false;
                        album = service.Insert(feed, newAlbum);
                    }
                    FileInfo finfo = new FileInfo(file);
                    using (FileStream fs = finfo.OpenRead())
                    {
                        // The file is always sent as image/jpeg, whatever its extension. Its name
                        // is the text after the last backslash: "C:\p.jpg" gives "p.jpg", and a
                        // path with no backslash gives index -1 + 1 = 0, so the whole string is
                        // used. The stream is closed when Insert returns or throws.
                        return service.Insert(new Uri(album.FeedUri), fs, "image/jpeg", file.Substring(file.LastIndexOf('\\') + 1)) as PicasaEntry;
                    }
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns null when there is no username, and otherwise a list that may be empty. Only one
        /// request is made, asking for 20 entries, so later posts are not read.
        /// </summary>
        public List<Post> GetPublishedPosts(ref Profile prof,ref Blog blog)
        {
            try
            {
                List<Post> PostList = new List<Post>(); 
                if (prof.Username != null && prof.Username.Length > 0)
                {


                    FeedQuery query = new FeedQuery(blog.ServiceFeed);
                    query.NumberToRetrieve = 20;

                    Service service = new Service("blogger", "DrataRa-moBlog-01");
                    GDataRequestFactory requestFactory = (GDataRequestFactory)service.RequestFactory;
                    requestFactory.Proxy = proxy;
                    service.setUserCredentials(prof.Username, prof.Password);
                    AtomFeed feed = service.Query(query);


                    foreach (AtomEntry entry in feed.Entries)
                    {
                        Post pst = new Post();
                        // The self link becomes PostId, so PostToBlogger and DeletePost can query
                        // the same entry back by this URI.
                        pst.PostId = entry.SelfUri.Content;
                        pst.Title = entry.Title.Text;
                        pst.Body = entry.Content.Content;
                        for (int i = 0; i < entry.Categories.Count; i++)
                        {
                            // Terms are joined with a trailing comma, so "a" and "b" give "a,b,";
                            // PostToBlogger's split drops the empty last piece. If Tags starts as
                            // null, C# concatenation treats it as empty.
                            pst.Tags = pst.Tags + entry.Categories[i].Term + ",";
                        }
                        pst.CreatedDate = entry.Published;
                        PostList.Add(pst);

                    }
                    query = null;
                    service = null;


                    return PostList;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Unlike the other methods, this one makes no username check. It does nothing when PostId
        /// is null; otherwise it fetches the entry by that URI and deletes the first result.
        /// </summary>
        public void DeletePost(ref Profile prof, ref Post post)
        {
            try
            {

                AtomEntry entry = new AtomEntry();
                FeedQuery query = new FeedQuery();
                Service service = new Service("blogger", "DrataRa-moBlog-01");
                service.Credentials = new GDataCredentials(prof.Username, prof.Password);
                GDataRequestFactory requestFactory = (GDataRequestFactory)service.RequestFactory;
                requestFactory.Proxy = proxy;
                if (post.PostId != null)
                {
                    query = new FeedQuery(post.PostId);
                    AtomFeed feed = service.Query(query);

                    entry = feed.Entries[0];
                    entry.Delete();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            }


        }
  

    /// <summary>
    /// Holds one blog's feed URI, name, id and categories, plus a list of posts kept only in
    /// memory.
    /// </summary>
    public class Blog
{
    
    private string _serviceFeed;
        private string _blogName;
        private string _blogId;
        private Category[] _categories;
        public string ServiceFeed
        {
            get { return _serviceFeed; }
            set { _serviceFeed = value; }
        }
        public string BlogName
        {
            get { return _blogName; }
            set { _blogName = value; }
        }
        public string BlogId
        {
            get { return _blogId; }
            set { _blogId = value; }
        }
        
        public Category[] Categories
        {
            get { return _categories; }
            set { _categories = value; }
        }

        /// <summary>
        /// Starts as an empty list; the setter can replace it, including with null, after which the
        /// post methods would fail.
        /// </summary>
        private List<Post> _posts = new List<Post>();
        
        public List<Post> Posts
        {
            get { return _posts; }
            set { _posts = value; }
        }

    
        public Blog() { }
        public Blog(string uri,string name) {
            ServiceFeed = uri;
            BlogName = name;
        }
        public override string ToString()
        {
            // A blog with no service feed shows "No Blog" even if it has a name.
            if (_serviceFeed == null)
                return "No Blog";
            return BlogName;
        }
        public void AddPost(Post post)
        {
            Posts.Add(post);
        }
        public void EditPost(Post post)
        {
            // IndexOf uses the list's default equality for Post. If the post is not found, pos is
            // -1 and the indexer throws ArgumentOutOfRangeException.
            int pos = Posts.IndexOf(post);
            Posts[pos] = post;
        }
        public void DeletePost(Post post)
        {
            Posts.Remove(post);
        }

    }

    /// <summary>
    /// With MappingAction.Ignore, members missing from an XML-RPC struct are left at their default
    /// values instead of causing a mapping error. Field names are the wire member names, such as
    /// mt_keywords.
    /// </summary>
    [XmlRpcMissingMapping(MappingAction.Ignore)]
    public struct BlogPost
    {
        public DateTime dateCreated;
        public string description;
        public string title;
        public string postid;
        public string[] categories;
        public string mt_keywords;
        
    }
    /// <summary>
    /// Same missing-member rule; holds a category's title and description.
    /// </summary>
    [XmlRpcMissingMapping(MappingAction.Ignore)]
    public struct Category
    {
      
      public string description;
      public string title;
      
      
    }

    [XmlRpcMissingMapping(MappingAction.Ignore)]
    public struct MediaObject
    {
      public string name;
     public string type;
        /// <summary>
        /// XML-RPC carries a byte array as base64.
        /// </summary>
        public byte[] bits;
      
    }
    [XmlRpcMissingMapping(MappingAction.Ignore)]
    public struct MediaObjectUrl
    {
      public string url;
      
      
    }

    /// <summary>
    /// One blog entry as returned in an XML-RPC list of a user's blogs.
    /// </summary>
    [XmlRpcMissingMapping(MappingAction.Ignore)]
    public struct UserBlog
    {
     public string url;
      public string blogid;
      public string blogName;
      
      
    }
    /// <summary>
    /// User details as an XML-RPC struct; absent members stay null.
    /// </summary>
    [XmlRpcMissingMapping(MappingAction.Ignore)]
    public struct UserInfo
    {
      public string url;
      public string blogid;
      public string blogName;
      public string firstname;
      public string lastname;
      public string email;
      public string nickname;
      
      
      
    }
}
