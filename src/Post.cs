using System;

namespace moBlog
{
    /// <summary>
    /// A post of a blog; kept in the data file with its blog until it is published.
    /// </summary>
    public class Post
    {
        private string _postId;
        private string _title;
        private string _body;
        private string _tags;
        private string _categories;
        private DateTime _createdDate;
        private bool _isDraft;

        /// <summary>
        /// The provider's id of the post; null until it is published.
        /// </summary>
        public string PostId
        {
            get { return _postId; }
            set { _postId = value; }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }
        /// <summary>
        /// Comma-separated tags.
        /// </summary>
        public string Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }
        /// <summary>
        /// Comma-terminated category names, e.g. "News,Tech,".
        /// </summary>
        public string Categories
        {
            get { return _categories; }
            set { _categories = value; }
        }
        public DateTime CreatedDate
        {
            get { return _createdDate; }
            set { _createdDate = value; }
        }
        public bool IsDraft
        {
            get { return _isDraft; }
            set { _isDraft = value; }
        }
    }
}
