// Stand-in for Google sign-in (ClientLogin), Blogger, Picasa Web Albums and LiveSpaces, which are gone.
// An HTTP proxy on 127.0.0.1: requests in absolute form, and CONNECT tunnels whose TLS it ends
// itself with a certificate it makes for the four hosts (written out as PEM for `cert-sync --user`).
// Blogs, posts, albums and photos are kept in memory; LiveSpaces' XML-RPC is handed on to WordPress.
// Usage: GoogleStandIn PORT WORDPRESS_XMLRPC_URL CERT_PEM PAGE_SIZE EMAIL:PASSWORD:BLOG[,BLOG...] ...
using System.Collections.Specialized;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Xml.Linq;

/// <summary>
/// Each post, album or photo gets a bare number from one counter shared by every feed as its
/// atom:id, unlike Blogger, whose ids are tag: URIs.
/// </summary>
static class StandIn
{
    static readonly XNamespace atom = "http://www.w3.org/2005/Atom";
    const string post = "http://schemas.google.com/g/2005#post", feed = "http://schemas.google.com/g/2005#feed";
    static readonly string[] hosts = { "www.google.com", "www.blogger.com", "picasaweb.google.com", "storage.msn.com" };

    class Account { public string Email, Password; }
    /// <summary>A feed of entries, newest first; only its owner may read or change it.</summary>
    class Feed { public Account Owner; public string Url; public List<XElement> Entries = new List<XElement>(); }
    record Response(int Status, string ContentType, byte[] Body);

    static readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(), tokens = new Dictionary<string, Account>();
    static readonly Dictionary<string, Feed> feeds = new Dictionary<string, Feed>();
    static readonly Dictionary<string, (string Type, byte[] Bytes)> media = new Dictionary<string, (string, byte[])>();
    static readonly HttpClient wordpress = new HttpClient(new HttpClientHandler { UseProxy = false });
    static string wordpressUrl;
    static int pageSize, nextId;

    static void Main(string[] args)
    {
        wordpressUrl = args[1];
        pageSize = int.Parse(args[3]);
        foreach (string arg in args.Skip(4))
        {
            string[] parts = arg.Split(':');
            Account account = accounts[parts[0]] = new Account { Email = parts[0], Password = parts[1] };
            Feed blogs = FeedFor(account, "https://www.blogger.com/feeds/" + account.Email + "/blogs");
            foreach (string name in parts[2].Split(','))
                Add(blogs, new XElement(atom + "entry", new XElement(atom + "title", name)), "https://www.blogger.com/feeds/{0}/posts/default", post);
        }
        X509Certificate2 certificate = MakeCertificate(args[2]);
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("listening on " + listener.LocalEndpoint);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            Task.Run(() => Serve(client, certificate));
        }
    }

    static X509Certificate2 MakeCertificate(string pemFile)
    {
        CertificateRequest request = new CertificateRequest("CN=moBlog service stand-in " + Guid.NewGuid(), RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
        foreach (string host in hosts)
            names.AddDnsName(host);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        File.WriteAllText(pemFile, certificate.ExportCertificatePem());
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    static void Serve(TcpClient client, X509Certificate2 certificate)
    {
        using (client)
        {
            try
            {
                Stream stream = client.GetStream();
                string[] head = ReadLine(stream).Split(' ');
                Dictionary<string, string> headers = ReadHeaders(stream);
                Uri target;
                if (head[0] == "CONNECT")
                {
                    Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                    SslStream tls = new SslStream(stream);
                    tls.AuthenticateAsServer(certificate);
                    stream = tls;
                    string host = head[1].Split(':')[0];
                    head = ReadLine(stream).Split(' ');
                    headers = ReadHeaders(stream);
                    target = new Uri("https://" + host + head[1]);
                }
                else
                    target = new Uri(head[1]);
                if (headers.GetValueOrDefault("Expect") == "100-continue")
                    Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                // Only Content-Length sets the body length. A request sent with chunked transfer
                // coding is read as having an empty body, and its chunks are then left unread on
                // the stream.
                byte[] body = new byte[int.Parse(headers.GetValueOrDefault("Content-Length", "0"))];
                stream.ReadExactly(body);
                string method = headers.GetValueOrDefault("X-HTTP-Method-Override", head[0]);
                Response response;
                lock (feeds)
                    response = target.Host == "storage.msn.com" ? null : Handle(method, target, headers, body);
                response ??= Forward(body);
                Write(stream, "HTTP/1.1 " + response.Status + " " + (HttpStatusCode)response.Status + "\r\nContent-Type: " + response.ContentType
                    + "\r\nContent-Length: " + response.Body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(response.Body);
                stream.Flush();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }
    }

    static string ReadLine(Stream stream)
    {
        StringBuilder line = new StringBuilder();
        for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
            if (b != '\r')
                line.Append((char)b);
        return line.ToString();
    }

    static Dictionary<string, string> ReadHeaders(Stream stream)
    {
        Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (string line = ReadLine(stream); line != ""; line = ReadLine(stream))
            headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
        return headers;
    }

    static void Write(Stream stream, string text)
    {
        stream.Write(Encoding.ASCII.GetBytes(text));
    }

    static Response Text(int status, string text)
    {
        return new Response(status, "text/plain", Encoding.UTF8.GetBytes(text));
    }

    static Response Atom(int status, XElement element)
    {
        return new Response(status, "application/atom+xml; charset=UTF-8", Encoding.UTF8.GetBytes(element.ToString()));
    }

    /// <summary>LiveSpaces' MetaWeblog endpoint: the call is handed on to WordPress.</summary>
    static Response Forward(byte[] body)
    {
        HttpResponseMessage answer = wordpress.PostAsync(wordpressUrl, new ByteArrayContent(body)).Result;
        return new Response((int)answer.StatusCode, "text/xml", answer.Content.ReadAsByteArrayAsync().Result);
    }

    static Response Handle(string method, Uri target, Dictionary<string, string> headers, byte[] body)
    {
        string path = target.AbsolutePath;
        if (path == "/accounts/ClientLogin")
        {
            NameValueCollection form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
            Account account = accounts.GetValueOrDefault(form["Email"] ?? "");
            if (account == null || account.Password != form["Passwd"])
                return Text(403, "Error=BadAuthentication\n");
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = account;
            // SID, LSID and Auth are one and the same token, unlike ClientLogin, which gave three
            // distinct values. Only the Auth value is looked up on later requests.
            return Text(200, "SID=" + token + "\nLSID=" + token + "\nAuth=" + token + "\n");
        }
        // Media bytes are served to any caller, with no Authorization header needed.
        if (path.StartsWith("/data/media/"))
            return media.TryGetValue(path, out var photo) ? new Response(200, photo.Type, photo.Bytes) : Text(404, "Not found");
        Account user = tokens.GetValueOrDefault(headers.GetValueOrDefault("Authorization", "").Replace("GoogleLogin auth=", ""));
        if (user == null)
            return Text(401, "Token invalid");
        string url = "https://" + target.Host + path;
        if (path == "/feeds/default/blogs")
            url = "https://www.blogger.com/feeds/" + user.Email + "/blogs";
        else if (path.StartsWith("/data/feed/api/user/") && !path.Contains("/albumid/"))
            url = FeedFor(user, "https://picasaweb.google.com/data/feed/api/user/" + user.Email).Url;
        Feed list = feeds.GetValueOrDefault(url);
        if (list != null && list.Owner == user)
            return FeedRequest(method, list, HttpUtility.ParseQueryString(target.Query), headers, body);
        list = feeds.GetValueOrDefault(url.Substring(0, url.LastIndexOf('/')));
        XElement entry = list?.Entries.FirstOrDefault(e => SelfUrl(e) == url);
        if (entry == null || list.Owner != user)
            return Text(404, "Not found");
        if (method == "DELETE")
            list.Entries.Remove(entry);
        else if (method == "PUT")
        {
            XElement replacement = AsHtml(XElement.Load(new MemoryStream(body)));
            replacement.Elements().Where(ServerSet).Remove();
            replacement.AddFirst(entry.Elements().Where(ServerSet));
            list.Entries[list.Entries.IndexOf(entry)] = entry = replacement;
        }
        return Atom(200, entry);
    }

    /// <summary>GET a page of the feed, or POST an Atom entry or a photo's bytes to it.</summary>
    static Response FeedRequest(string method, Feed list, NameValueCollection query, Dictionary<string, string> headers, byte[] body)
    {
        if (method == "POST")
        {
            string type = headers.GetValueOrDefault("Content-Type", "").Split(';')[0];
            if (type == "application/atom+xml")
                return Atom(201, Add(list, AsHtml(XElement.Load(new MemoryStream(body))), list.Url.Contains("picasaweb") ? list.Url + "/albumid/{0}" : null, feed));
            XElement photo = Add(list, new XElement(atom + "entry", new XElement(atom + "title", headers.GetValueOrDefault("Slug", "photo"))), null, null);
            string src = "/data/media/" + photo.Element(atom + "id").Value;
            media[src] = (type, body);
            photo.Add(new XElement(atom + "content", new XAttribute("type", type), new XAttribute("src", "https://picasaweb.google.com" + src)));
            return Atom(201, photo);
        }
        int start = int.Parse(query["start-index"] ?? "1"), count = int.Parse(query["max-results"] ?? pageSize.ToString());
        // The page has no openSearch totalResults, startIndex or itemsPerPage elements, unlike
        // GData feeds. Clients can tell that more pages exist only from the "next" link.
        XElement page = new XElement(atom + "feed", new XElement(atom + "id", list.Url), new XElement(atom + "title", list.Url),
            new XElement(atom + "updated", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")),
            Link(post, list.Url), Link("self", list.Url), list.Entries.Skip(start - 1).Take(count));
        if (start - 1 + count < list.Entries.Count)
            page.Add(Link("next", list.Url + "?start-index=" + (start + count) + "&max-results=" + count));
        return Atom(200, page);
    }

    /// <summary>
    /// Makes the entry one of the feed's, newest first, with an id, self and edit links and a
    /// published date; where childFeed is given, the entry also leads to a feed of its own.
    /// </summary>
    static XElement Add(Feed list, XElement entry, string childFeed, string childRel)
    {
        // An entry gets only an id, self and edit links, a published date and, for blogs and
        // albums, a child feed link. It has no alternate link, author or updated element, unlike
        // the entries Blogger serves.
        string id = (++nextId).ToString(), url = list.Url + "/" + id;
        entry.Elements().Where(ServerSet).Remove();
        entry.AddFirst(new XElement(atom + "id", id), Link("self", url), Link("edit", url),
            new XElement(atom + "published", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")));
        if (childFeed != null)
            entry.Add(Link(childRel, FeedFor(list.Owner, string.Format(childFeed, id)).Url));
        list.Entries.Insert(0, entry);
        return entry;
    }

    /// <summary>Keeps xhtml content as html text, as Blogger serves posts.</summary>
    static XElement AsHtml(XElement entry)
    {
        XElement content = entry.Element(atom + "content");
        if ((string)content?.Attribute("type") == "xhtml")
        {
            foreach (XElement element in content.Descendants())
                element.Name = element.Name.LocalName;
            content.ReplaceNodes(string.Concat(content.Nodes()));
            content.SetAttributeValue("type", "html");
        }
        return entry;
    }

    /// <summary>The parts of an entry that the server sets: id, links and published date.</summary>
    static bool ServerSet(XElement element)
    {
        return element.Name == atom + "id" || element.Name == atom + "link" || element.Name == atom + "published";
    }

    static Feed FeedFor(Account owner, string url)
    {
        if (!feeds.ContainsKey(url))
            feeds[url] = new Feed { Owner = owner, Url = url };
        return feeds[url];
    }

    static XElement Link(string rel, string href)
    {
        return new XElement(atom + "link", new XAttribute("rel", rel), new XAttribute("type", "application/atom+xml"), new XAttribute("href", href));
    }

    static string SelfUrl(XElement entry)
    {
        return entry.Elements(atom + "link").First(l => (string)l.Attribute("rel") == "self").Attribute("href").Value;
    }
}
