// 五个种子搜索站（ciliy、btbook、btsou8、btcerise、sosobttt）的替身，不是真的网站。
// 它是本机的一个 HTTP 代理：程序经 src/App.config 的 defaultProxy 把请求发到这里，请求行里是完整地址，
// 按主机和路径选站，在 entries.txt 里找名称含关键词的条目，按页用该站解析正则所读的标记回答。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SiteStub
{
    class Entry
    {
        public string Name, Size, Popularity, Hash;
        public string Magnet { get { return "magnet:?xt=urn:btih:" + Hash; } }
    }

    class Site
    {
        public string Path;   // 匹配 PathAndQuery，组 key 是关键词，组 page 是页码
        public int FirstPage;
        public Func<Entry, string, string> Item;
    }

    static class Program
    {
        const int PerPage = 5;
        static List<Entry> entries;

        static readonly Dictionary<string, Site> Sites = new Dictionary<string, Site>
        {
            { "www.ciliy.org", new Site { Path = @"^/word/(?<key>.*)_(?<page>\d+)\.html$", FirstPage = 0, Item = (e, key) =>
                "<li>\n<a href=\"/h/" + e.Hash + ".html\" target=\"_blank\">" + e.Name + "</a>\n" +
                "<p>大小: " + e.Size + " \n文件数: " + e.Popularity + " </p>\n</li>\n" } },
            { "www.btbook.tech", new Site { Path = @"^/search/(?<key>.*)/(?<page>\d+)-1\.html$", FirstPage = 1, Item = (e, key) =>
                "<div class=\"search-item\">\n<h3><a href=\"" + e.Magnet + "\" target=\"_blank\">" + e.Name + "</a></h3>\n" +
                "<div class=\"item-bar\"><span>文件大小：<b>" + e.Size + "</b></span> <span>下载热度：<b>" + e.Popularity + "</b></span>\n" +
                "<a href=\"" + e.Magnet + "\" class=\"download\">磁力链接</a></div>\n</div>\n" } },
            { "www.btsou8.net", new Site { Path = @"^/list/(?<key>.*)/(?<page>\d+)/time_d$", FirstPage = 1, Item = (e, key) =>
                "<li>\n<a href=\"" + e.Magnet + "\" target=\"_blank\">" + e.Name + "</a>\n" +
                "<p>大小:<span>" + e.Size + "</span> 访问热度:<span>" + e.Popularity + "</span> <a href=\"" + e.Magnet + "\">磁力链接</a></p>\n</li>\n" } },
            { "www.btcerise.me", new Site { Path = @"^/search\?keyword=(?<key>[^&]*)&p=(?<page>\d+)$", FirstPage = 1, Item = (e, key) =>
                "<div class=\"r\">\n<a target=\"_blank\"><h5>" + e.Name + "</h5></a>\n" +
                "<p><span class=\"prop_val\">" + e.Hash + "</span> <span class=\"prop_val\">" + e.Size + "</span> <span class=\"prop_val\">" + e.Popularity + "</span></p>\n" +
                "<a href=\"" + e.Magnet + "\">磁力链接</a><!--/link-->\n</div>\n" } },
            { "www.sosobttt.com", new Site { Path = @"^/s/(?<key>.*)/(?<page>\d+)$", FirstPage = 1, Item = (e, key) =>
                "<div class=\"link\"><a href=\"" + e.Magnet + "\"><script>document.write(decodeURIComponent(\"" + Encoded(e.Name, key) + "\"));</script></a>\n" +
                "<p>大小：<b class=\"yellow-box\">" + e.Size + "</b> 热度：<span class=\"prop_val\">" + e.Popularity + "</span></p>\n</div><!--/link-->\n" } },
        };

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            entries = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "entries.txt"), Encoding.UTF8)
                .Where(l => l.Trim() != "" && !l.StartsWith("#"))
                .Select(l => l.Split('\t'))
                .Select(f => new Entry { Name = f[0], Size = f[1], Popularity = f[2], Hash = f[3] })
                .ToList();
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("site stand-in: " + entries.Count + " entries, proxy on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }   // 读完请求头再回答
                Uri uri;
                string body = request.Length == 3 && Uri.TryCreate(request[1], UriKind.Absolute, out uri) ? Page(uri) : null;
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? "<html><body>404</body></html>");
                byte[] head = Encoding.ASCII.GetBytes((body == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") +
                    "\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        // 该地址的页面；不认识的地址为 null
        static string Page(Uri uri)
        {
            Match detail = Regex.Match(uri.AbsolutePath, "^/h/(?<hash>[0-9a-f]{40})\\.html$");
            if (uri.Host == "www.ciliy.org" && detail.Success)
            {
                Entry e = entries.FirstOrDefault(x => x.Hash == detail.Groups["hash"].Value);
                return e == null ? null : "<html><head><meta charset=\"utf-8\"></head><body>\n<h1>" + e.Name + "</h1>\n" +
                    "<textarea onclick=\"this.select()\">" + e.Magnet + "</textarea>\n</body></html>";
            }
            Site site;
            Match m;
            // Unlike a real proxy, which would forward requests to any host, this one answers
            // every request itself, so any host outside these five, or any path that the site's
            // pattern does not match, gets a 404 page.
            if (!Sites.TryGetValue(uri.Host, out site) || !(m = Regex.Match(uri.PathAndQuery, site.Path)).Success) { return null; }
            string key = Uri.UnescapeDataString(m.Groups["key"].Value);
            int page = int.Parse(m.Groups["page"].Value) - site.FirstPage;
            IEnumerable<Entry> hits = key == "" || page < 0 ? Enumerable.Empty<Entry>() :
                entries.Where(e => e.Name.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0).Skip(page * PerPage).Take(PerPage);
            return "<html><head><meta charset=\"utf-8\"></head><body>\n" + string.Concat(hits.Select(e => site.Item(e, key))) +
                "<ul class=\"pages\"><li><a href=\"#\">上一页</a></li><li><a href=\"#\">下一页</a></li></ul>\n</body></html>";
        }

        // sosobttt 的名称：URL 编码（空格为 %20），关键词包在红色 font 标签里，标签里的空格写作 +
        static string Encoded(string name, string key)
        {
            StringBuilder sb = new StringBuilder();
            int at = 0, hit;
            while ((hit = name.IndexOf(key, at, StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                sb.Append(Uri.EscapeDataString(name.Substring(at, hit - at)));
                sb.Append("%3Cfont+color%3D%22red%22%3E" + Uri.EscapeDataString(name.Substring(hit, key.Length)) + "%3C%2Ffont%3E");
                at = hit + key.Length;
            }
            return sb.Append(Uri.EscapeDataString(name.Substring(at))).ToString();
        }
    }
}
