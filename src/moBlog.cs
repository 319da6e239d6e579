/*
 * Holds the application's saved state, the list of profiles and the proxy settings, and persists
 * the whole object with XmlSerializer to moBlog.xml in the executable's folder. Load first moves a
 * data file left in the user's application data folder, then deserializes, falling back to an
 * empty object on IOException. GetBlogs, PublishPost, GetPublishedPosts and DeletePost pick a
 * client by the profile's Provider string: Blogger uses the Blogger class, the others use
 * MetaWebLogAPI aimed at BlogURL plus /xmlrpc.php or at a fixed LiveSpaces endpoint. frmPost
 * reaches these through frmHome.moblogger.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Xml.XPath;
using moBlog.MetaWeblog2;

namespace moBlog
{
	public class moBlog
	{
		/// <summary>
		/// Serialized through the public Profiles property; replacing the list through its setter
		/// changes what Save writes.
		/// </summary>
		private List<Profile> profiles = new List<Profile>();
        
        /// <summary>
        /// Older location of the data file, used only by GetOldFile for migration.
        /// </summary>
        public static string ApplicationDataDirectory
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MoBlogger";
            }
        }


         public static string ApplicationDirectory
         {
             get
             {
                 // Takes the path of the assembly's first module and keeps everything up to and
                 // including the last separator, so \Program Files\moBlog\moBlog.exe gives
                 // \Program Files\moBlog\.
                 System.Reflection.Assembly appAssembly = Assembly.GetExecutingAssembly();
                 //get the fully qualified name of the executable
                 String appName = appAssembly.GetModules()[0].FullyQualifiedName;
                 //get the path to the executable directory
                 return appName.Substring(0, appName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
             }
         }

        public static string DataFile
        {
            get
            {
                return ApplicationDirectory + @"\" + dataFile;
            }
        }

        /// <summary>
        /// File name shared by DataFile and the old path built in GetOldFile.
        /// </summary>
        static readonly string dataFile = "moBlog.xml"; 

		/// <summary>
		/// XmlSerializer needs this public parameterless constructor to create the object in Load.
		/// </summary>
		public moBlog()
		{
		}

		public void AddProfile(Profile profileToAdd)
		{
			Profiles.Add(profileToAdd); 
		}

		public void EditProfile(Profile profileToEdit)
		{
			// IndexOf finds the entry through Equals; if the profile is not in the list it returns
			// -1 and the assignment throws ArgumentOutOfRangeException.
			int index = Profiles.IndexOf(profileToEdit); 
			Profiles[index] = profileToEdit; 
		}

        public System.Collections.Generic.List<Profile> Profiles
		{
			get
			{
				return profiles;
			}
			set
			{
				profiles = value;
			}
		}
		
		/// <summary>
		/// Proxy Support
		/// </summary>
		bool isProxy;
		/// <summary>
		/// Each proxy field has a public read/write property, so XmlSerializer writes it to the
		/// data file together with the profiles.
		/// </summary>
		string proxyAddr;
		int proxyPort;
		string proxyUsername;
		string proxyPassword;
		string proxyDomain;

		public bool IsProxy
		{
			get
			{
				return isProxy;
			}
			set
			{
				isProxy = value;
			}
		}

		public string ProxyAddr
		{
			get
			{
				return proxyAddr;
			}
			set
			{
				proxyAddr = value;
			}
		}

		public int ProxyPort
		{
			get
			{
				return proxyPort;
			}
			set
			{
				proxyPort = value;
			}
		}

		public string ProxyUserName
		{
			get
			{
				return proxyUsername;
			}
			set
			{
				proxyUsername = value;
			}
		}

		public string ProxyPassword
		{
			get
			{
				return proxyPassword;
			}
			set
			{
				proxyPassword = value;
			}
		}

		public string ProxyDomain
		{
			get
			{
				return proxyDomain;
			}
			set
			{
				proxyDomain = value;
			}
		}


        /// <summary>
        /// Saves the serialized object with path support. Serializes the full class.
        /// </summary>
		public void Save()
		{
			StreamWriter objStreamWriter = null;
			try
			{
				// Makes sure the executable's folder exists before the file is opened.
				if (!Directory.Exists(ApplicationDirectory))
				{
					Directory.CreateDirectory(ApplicationDirectory); 
				}

				// The StreamWriter overwrites any existing file, so each Save replaces the whole
				// saved state.
				objStreamWriter = new StreamWriter(DataFile);
				XmlSerializer x = new XmlSerializer(typeof (moBlog));
				// Only public instance state is written: the profiles and proxy settings, not the
				// static path properties.
				x.Serialize(objStreamWriter, this);
			}
			catch (Exception ae)
			{
				throw ae; 
			}
			finally
			{
				// Closing in finally releases the file even when serialization throws.
				if (objStreamWriter != null)
					objStreamWriter.Close(); 
			}
		}

        /// <summary>
        /// Moves the data file from the old application data folder to the program folder.
        /// </summary>
        public static void GetOldFile()
        {
            string oldDataFile = ApplicationDataDirectory + @"\" + dataFile;
            if (Directory.Exists(ApplicationDataDirectory))
            {
                // Migration happens only when the old folder exists, the new file does not and the
                // old file does; in every other case nothing is touched.
                if (!(File.Exists(DataFile)))
                {
                    if ((File.Exists(oldDataFile)))
                    { 
                        File.Copy(oldDataFile, DataFile);
                        // After the copy the whole old folder is deleted recursively, including
                        // any other files in it.
                        Directory.Delete(ApplicationDataDirectory, true);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the serialized object. Deserializes the full class.
        /// </summary>
        /// <returns></returns>
        public static moBlog Load()
        {
            moBlog thisBlog = null;
            StreamReader objReader = null;
            // Migration runs before every read, so a file left in the old folder is picked up on
            // the first load.
            GetOldFile(); 
            try
            {
                objReader = new StreamReader(DataFile);
                XmlSerializer x = new XmlSerializer(typeof (moBlog));
                thisBlog = (moBlog) x.Deserialize(objReader);
            }
            catch (IOException)
            {
                // A missing or unreadable file gives an empty moBlog; a corrupt one is thrown on as
                // an error, so no later Save overwrites it.
                thisBlog = new moBlog();
            }
            finally
            {
                if (objReader != null)
                    objReader.Close(); 
            }
            return thisBlog; 
        }

        /// <summary>
        /// Gets the blogs of the profile from its provider.
        /// </summary>
        /// <param name="prof"></param>
        public void GetBlogs(ref Profile prof)
        {       
            // No default case: an unknown provider leaves the profile untouched and raises no
            // error.
            switch(prof.Provider)
	        {		
            case "Blogger":
            Blogger b = new Blogger();
            b.GetBloggerBlogs(ref prof);
            break; 
            case "Wordpress":
            MetaWebLogAPI wp = new MetaWebLogAPI();
            // WordPress providers are reached at the blog URL with /xmlrpc.php appended.
            wp.Url = prof.BlogURL + @"/xmlrpc.php";
            wp.GetBlogs(ref prof);
            break; 
            case "Wordpress.com":
            MetaWebLogAPI wp2 = new MetaWebLogAPI();
            wp2.Url = prof.BlogURL + @"/xmlrpc.php";
            wp2.GetBlogs(ref prof);
            break; 
            case "LiveSpaces":
            MetaWebLogAPI liveSpaces = new MetaWebLogAPI();
            // LiveSpaces ignores BlogURL and uses one fixed MetaWeblog endpoint.
            liveSpaces.Url = "https://storage.msn.com/storageservice/MetaWeblog.rpc"; 
            liveSpaces.GetBlogs(ref prof);
            break; 
	        	   
		    }

        }

        /// <summary>
        /// Publishes a new post through the provider of the profile.
        /// </summary>
        /// <param name="prof"></param>
        /// <param name="blog"></param>
        /// <param name="post"></param>
        public void PublishPost(ref Profile prof, ref Blog blog, Post post)
        {
            // As in GetBlogs, an unknown provider matches no case, so the post is not sent and no
            // error is raised.
            switch(prof.Provider)
	        {		
            case "Blogger":
                Blogger blogger = new Blogger();
                blogger.PostToBlogger(ref prof, ref blog, post); 
                break; 
            case "Wordpress":
                MetaWebLogAPI wp = new MetaWebLogAPI();
                wp.Url = prof.BlogURL + @"/xmlrpc.php"; 
                wp.Post(ref prof, ref blog, post); 
            break;
            case "Wordpress.com":
                MetaWebLogAPI wp1 = new MetaWebLogAPI();
                wp1.Url = prof.BlogURL + @"/xmlrpc.php"; 
                wp1.Post(ref prof, ref blog, post); 
            break;
            case "LiveSpaces":
                MetaWebLogAPI liveSpaces = new MetaWebLogAPI();
                liveSpaces.Url = "https://storage.msn.com/storageservice/MetaWeblog.rpc"; 
                liveSpaces.Post(ref prof, ref blog, post); 
            break; 
            
	        }
        }

        /// <summary>
        /// Gets published posts
        /// </summary>
        /// <param name="prof"></param>
        /// <param name="blog"></param>
        /// <returns></returns>
        public List<Post> GetPublishedPosts(ref Profile prof, ref Blog blog)
        {
            switch (prof.Provider)
            {
                case "Blogger":

                    Blogger blogger = new Blogger();
                    return blogger.GetPublishedPosts(ref prof, ref blog);

                case "Wordpress":
                case "Wordpress.com":
                    
                    MetaWebLogAPI wpClient = new MetaWebLogAPI();
                    wpClient.Url = prof.BlogURL + @"/xmlrpc.php";
                    return wpClient.GetPublishedPosts(ref prof, ref blog);
                    

                case "LiveSpaces":

                    MetaWebLogAPI liveSpaces = new MetaWebLogAPI();
                    liveSpaces.Url = "https://storage.msn.com/storageservice/MetaWeblog.rpc";
                    return liveSpaces.GetPublishedPosts(ref prof, ref blog);

                // Unlike GetBlogs and PublishPost, an unknown provider falls back to the client at
                // BlogURL plus /xmlrpc.php.
                default:
                    MetaWebLogAPI wpClient1 = new MetaWebLogAPI();
                    wpClient1.Url = prof.BlogURL + @"/xmlrpc.php";
                    return wpClient1.GetPublishedPosts(ref prof, ref blog);
            }
        }

        /// <summary>
        /// Removes the post on the server only; frmPost removes the local copy itself afterwards.
        /// </summary>
        public void DeletePost(ref Profile prof, ref Blog blog, ref Post post)
        {
            switch (prof.Provider)
            {
                case "Blogger":

                    Blogger blogger = new Blogger();
                    // The delete calls take only the profile and the post; the blog argument is
                    // not passed on.
                    blogger.DeletePost(ref prof, ref post);
                    break;
                case "Wordpress":
                case "Wordpress.com":
                    MetaWebLogAPI wpClient = new MetaWebLogAPI();
                    wpClient.Url = prof.BlogURL + @"/xmlrpc.php";
                    wpClient.DeletePost(ref prof, ref post);
                    break;
                case "LiveSpaces":
                    MetaWebLogAPI liveSpaces = new MetaWebLogAPI();
                    liveSpaces.Url = "https://storage.msn.com/storageservice/MetaWeblog.rpc";
                    liveSpaces.DeletePost(ref prof, ref post);
                    break;

                // Unknown providers fall back to the MetaWeblog client at BlogURL plus
                // /xmlrpc.php, as in GetPublishedPosts.
                default:
                    MetaWebLogAPI wpClient1 = new MetaWebLogAPI();
                    wpClient1.Url = prof.BlogURL + @"/xmlrpc.php";
                    wpClient1.DeletePost(ref prof, ref post);
                    break;
            }
        }

		
	}
}
