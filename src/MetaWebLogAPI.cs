/*
 * Calls a blog service over XML-RPC and maps its wire types to and from the app's Profile, Blog
 * and Post objects. Each attributed method sends one remote call. GetBlogs, Post, UploadImage,
 * GetPublishedPosts and DeletePost build on those calls, taking the credentials from a Profile and
 * the blog id from a Blog. Post uploads the images marked in the body first, then sends the
 * finished text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CookComputing.XmlRpc;

namespace moBlog.MetaWeblog2
{
    /// <summary>
    /// Client of the MetaWeblog and Blogger XML-RPC APIs at Url, for the Wordpress, Wordpress.com
    /// and LiveSpaces providers.
    /// </summary>
    public class MetaWebLogAPI : XmlRpcClientProtocol
    {
        /// <summary>
        /// Passed as the application key by GetBlogs and DeletePost; inside getUsersBlogs and
        /// deletePost a parameter of the same name hides it.
        /// </summary>
        private const string appKey = "moBlog";

        /// <summary>
        /// Invoke finds this proxy method by its .NET name and sends the call under the
        /// XmlRpcMethod attribute's name; the result is cast to the declared type, and every
        /// wrapper below works the same way.
        /// </summary>
        [XmlRpcMethod("blogger.getUsersBlogs")]
        public UserBlog[] getUsersBlogs(string appKey, string username, string password)
        {
            return (UserBlog[])Invoke("getUsersBlogs", appKey, username, password);
        }

        [XmlRpcMethod("metaWeblog.getCategories")]
        public Category[] getCategories(string blogid, string username, string password)
        {
            return (Category[])Invoke("getCategories", blogid, username, password);
        }

        [XmlRpcMethod("metaWeblog.newMediaObject")]
        public MediaObjectUrl newMediaObject(string blogid, string username, string password, MediaObject mediaObject)
        {
            return (MediaObjectUrl)Invoke("newMediaObject", blogid, username, password, mediaObject);
        }

        [XmlRpcMethod("metaWeblog.newPost")]
        public string newPost(string blogid, string username, string password, BlogPost post, bool publish)
        {
            return (string)Invoke("newPost", blogid, username, password, post, publish);
        }

        [XmlRpcMethod("metaWeblog.editPost")]
        public bool editPost(string postid, string username, string password, BlogPost post, bool publish)
        {
            return (bool)Invoke("editPost", postid, username, password, post, publish);
        }

        [XmlRpcMethod("metaWeblog.getRecentPosts")]
        public BlogPost[] getRecentPosts(string blogid, string username, string password, int numberOfPosts)
        {
            return (BlogPost[])Invoke("getRecentPosts", blogid, username, password, numberOfPosts);
        }

        [XmlRpcMethod("blogger.deletePost")]
        public bool deletePost(string appKey, string postid, string username, string password, bool publish)
        {
            return (bool)Invoke("deletePost", appKey, postid, username, password, publish);
        }

        /// <summary>
        /// Replaces the profile's blogs with the account's blogs, each with its categories.
        /// </summary>
        public void GetBlogs(ref Profile prof)
        {
            // Blogs are cleared only after this call returns, so if it throws the old list is
            // kept; a throw in a later getCategories leaves only the blogs added before it.
            UserBlog[] userBlogs = getUsersBlogs(appKey, prof.Username, prof.Password);
            prof.ClearBlogs();
            foreach (UserBlog userBlog in userBlogs)
            {
                Blog blog = new Blog(userBlog.url, userBlog.blogName);
                blog.BlogId = userBlog.blogid;
                blog.Categories = getCategories(userBlog.blogid, prof.Username, prof.Password);
                prof.Blogs.Add(blog);
            }
        }

        /// <summary>
        /// Uploads the images the body marks, then publishes the post: a new one when it has no
        /// PostId, else the published one is edited in place.
        /// </summary>
        public void Post(ref Profile prof, ref Blog blog, Post post)
        {
            int start, end;
            // Each pass takes the first marker pair, and the loop ends when no opening marker is
            // left or one has no closing marker after it. Example: in "Hi <#img>\a.jpg<#img/>",
            // start is 3 and end is 15, so the file is the 6 characters from index 9, "\a.jpg".
            while ((start = post.Body.IndexOf("<#img>")) >= 0 && (end = post.Body.IndexOf("<#img/>", start)) >= 0)
            {
                string file = post.Body.Substring(start + 6, end - start - 6);
                // Replace swaps every identical marker, so a file marked twice is uploaded once;
                // post.Body changes in place, so if an upload throws, markers already done stay
                // replaced and nothing is posted.
                post.Body = post.Body.Replace("<#img>" + file + "<#img/>", "<img src='" + UploadImage(prof, blog, file) + "' />");
            }
            BlogPost content = new BlogPost();
            content.title = post.Title;
            content.description = post.Body;
            content.dateCreated = post.CreatedDate;
            // Empty entries are dropped, so "News,Tech," gives ["News", "Tech"].
            content.categories = post.Categories.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            content.mt_keywords = post.Tags;
            // Both calls publish at once; keeping the returned id on post makes a repeat Post of
            // the same object an edit.
            if (post.PostId == null)
                post.PostId = newPost(blog.BlogId, prof.Username, prof.Password, content, true);
            else
                editPost(post.PostId, prof.Username, prof.Password, content, true);
        }

        /// <summary>
        /// Uploads an image file and returns its URL.
        /// </summary>
        public string UploadImage(Profile prof, Blog blog, string file)
        {
            MediaObject image = new MediaObject();
            image.name = Path.GetFileName(file);
            // Every file is sent as JPEG whatever its extension, named without its folder, read
            // whole into memory.
            image.type = "image/jpeg";
            image.bits = File.ReadAllBytes(file);
            return newMediaObject(blog.BlogId, prof.Username, prof.Password, image).url;
        }

        /// <summary>
        /// Gets the blog's 20 most recent posts.
        /// </summary>
        public List<Post> GetPublishedPosts(ref Profile prof, ref Blog blog)
        {
            List<Post> posts = new List<Post>();
            foreach (BlogPost published in getRecentPosts(blog.BlogId, prof.Username, prof.Password, 20))
            {
                Post post = new Post();
                post.PostId = published.postid;
                post.Title = published.title;
                post.Body = published.description;
                post.Tags = published.mt_keywords;
                // Each name gets a trailing comma, so ["News", "Tech"] becomes "News,Tech,", which
                // Post splits back into the same names.
                post.Categories = string.Concat(published.categories.Select(c => c + ","));
                post.CreatedDate = published.dateCreated;
                posts.Add(post);
            }
            return posts;
        }

        public void DeletePost(ref Profile prof, ref Post post)
        {
            deletePost(appKey, post.PostId, prof.Username, prof.Password, true);
        }
    }
}
