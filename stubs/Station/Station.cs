/*
 * Stand-in for the station's web site. It serves on 127.0.0.1 as the HTTP proxy that the client is
 * pointed at, for whichever of the station's hosts the client names, and writes each page in the form
 * that the web client's parsers read. Its accounts, tracks and first chat lines come from
 * station.json beside it; the tracks play in turn in real time, from the station's start.
 *
 *     dotnet run --project stubs/Station -- PORT
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Station
{
    public class Account
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string ChatPassword { get; set; }
    }

    public class Track
    {
        public string Album { get; set; }
        public string Artist { get; set; }
        public string Title { get; set; }
        public int Seconds { get; set; }
        public string Cover { get; set; }
        public string Requester { get; set; }
        public string Comment { get; set; }
    }

    public class ChatLine
    {
        public DateTime Posted { get; set; }
        public string Author { get; set; }
        public string Text { get; set; }
    }

    public class StationData
    {
        public List<Account> Accounts { get; set; }
        public List<Track> Tracks { get; set; }
        public List<ChatLine> Chat { get; set; }
    }

    public class StationSite
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
        private readonly StationData data;
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        private TcpListener listener;

        /// <summary>When the first track began; the tracks play in turn from here.</summary>
        public DateTime Started { get; set; }

        public StationSite(string dataFile)
        {
            data = JsonSerializer.Deserialize<StationData>(File.ReadAllText(dataFile));
            Started = DateTime.Now;
            foreach (ChatLine line in data.Chat)
                line.Posted = Started;
        }

        public static void Main(string[] args)
        {
            StationSite site = new StationSite(Path.Combine(AppContext.BaseDirectory, "station.json"));
            int port = site.Start(int.Parse(args[0]));
            Console.WriteLine("The station's site serves as the HTTP proxy http://127.0.0.1:" + port + "/ (Ctrl+C ends it)");
            Task.Delay(-1).Wait();
        }

        /// <summary>Listens on 127.0.0.1:port (0 takes a free one) and gives the port.</summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                // The request line and headers, up to the empty line.
                List<string> head = new List<string>();
                StringBuilder line = new StringBuilder();
                int b;
                while ((b = stream.ReadByte()) != -1)
                {
                    if (b == '\n')
                    {
                        if (line.Length == 0)
                            break;
                        head.Add(line.ToString());
                        line.Clear();
                    }
                    else if (b != '\r')
                        line.Append((char)b);
                }
                if (head.Count == 0)
                    return;

                Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string header in head.Skip(1))
                {
                    int colon = header.IndexOf(':');
                    if (colon > 0)
                        headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
                }
                string[] request = head[0].Split(' ');
                string length;
                // Only Content-Length sizes the body, so a request sent with Transfer-Encoding:
                // chunked, which HTTP/1.1 allows, is read here as having no body, and its chunks
                // are left unread on the stream.
                byte[] body = new byte[headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
                // Any Expect header gets the interim 100 Continue reply, whatever its value,
                // whereas HTTP defines that reply only for the value 100-continue.
                if (headers.ContainsKey("Expect"))
                    Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                for (int read = 0; read < body.Length; )
                    read += stream.Read(body, read, body.Length - read);

                Uri uri = new Uri(new Uri("http://" + headers["Host"]), request[1]);
                string cookie;
                headers.TryGetValue("Cookie", out cookie);
                string setCookie = null;
                int status = 200;
                string page = Page(request[0].ToUpperInvariant(), uri, Form(Latin1.GetString(body)), cookie, ref status, ref setCookie);

                byte[] content = Latin1.GetBytes(page);
                // The reason phrase is OK for 200 and Error for every other status, such as 403
                // and 404, instead of HTTP's own phrases; HTTP has clients rely on the number, not
                // the phrase.
                Write(stream, "HTTP/1.1 " + status + (status == 200 ? " OK" : " Error") + "\r\n"
                    + "Content-Type: text/html; charset=ISO-8859-1\r\n"
                    + "Content-Length: " + content.Length + "\r\n"
                    + (setCookie != null ? "Set-Cookie: " + setCookie + "\r\n" : "")
                    + "Connection: close\r\n\r\n");
                stream.Write(content, 0, content.Length);
            }
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Latin1.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static Dictionary<string, string> Form(string text)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in text.TrimStart('?').Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                    form[pair.Substring(0, equals)] = WebUtility.UrlDecode(pair.Substring(equals + 1));
            }
            return form;
        }

        private string Page(string method, Uri uri, Dictionary<string, string> post, string cookie, ref int status, ref string setCookie)
        {
            Dictionary<string, string> query = Form(uri.Query);
            string name;
            query.TryGetValue("name", out name);
            lock (data)
            {
                switch (uri.AbsolutePath)
                {
                    case "/playing.php":
                        return NowPlaying();
                    case "/modules/Queue_Played/Queue_Played-gen.php":
                        return Queue();
                    case "/modules/ClearChat/block-files/view.php":
                        return Chat();
                    case "/modules/ClearChat/undocked-files/input.php":
                        return Post(post, ref status);
                    case "/modules.php":
                        if (name == "Your_Account" && method == "POST")
                            return Login(post, ref setCookie);
                        if (name == "About_DALTATO")
                            return About(cookie);
                        break;
                }
            }
            status = 404;
            return "<html><body>Not Found</body></html>";
        }

        /// <summary>The track playing now, by the time since the start, and its seconds left.</summary>
        private int Playing(out int secondsLeft)
        {
            int total = data.Tracks.Sum(t => t.Seconds);
            int elapsed = (int)((DateTime.Now - Started).TotalSeconds) % total;
            int index = 0;
            while (elapsed >= data.Tracks[index].Seconds)
                elapsed -= data.Tracks[index++].Seconds;
            secondsLeft = data.Tracks[index].Seconds - elapsed;
            return index;
        }

        private static string AlbumPage(Track track)
        {
            return "modules.php?name=VG_Info&amp;question=" + track.Album.Replace(' ', '_');
        }

        private string NowPlaying()
        {
            int secondsLeft;
            Track track = data.Tracks[Playing(out secondsLeft)];
            string requester = string.IsNullOrEmpty(track.Requester) ? "<b></b><i>System/Admin</i></div>"
                : track.Requester + (string.IsNullOrEmpty(track.Comment) ? "" : " - " + track.Comment) + "</div>";
            return "<html><body>\n<table><tr>\n"
                + "<!-- Album Cover START -->\n"
                + "<td width=\"110\" height=\"110\">\n"
                + "<a href=\"" + AlbumPage(track) + "\" title=\"" + track.Album + "\">\n"
                + "<img src=\"" + track.Cover + "\" width=\"110\" height=\"110\" alt=\"Album Cover\" class=\"vgcimg\"></a>\n"
                + "</td>\n<!-- Album Cover END -->\n"
                + "<!-- Song Info Cell START -->\n<td>\n<b>Now playing</b>\n"
                + "<a href=\"" + AlbumPage(track) + "\">" + track.Album + "</a> by <a href=\"modules.php?name=Artist_Info&amp;artist="
                + track.Artist.Replace(' ', '_') + "\">" + track.Artist + "</a><br>" + track.Title + " -\n"
                + "</td>\n<!-- Song Info Cell END -->\n</tr></table>\n"
                + "<script type=\"text/javascript\">\nvar countdownTime = " + secondsLeft + ";\n"
                + "aspnet_chat.DisplayCountdown('m1', countdownTime);\n</script>\n"
                + "<div class=\"request\"><b>Request by:</b>\n" + requester + "\n</body></html>\n";
        }

        /// <summary>Those to come, then those played, most recent first, each list numbered from 1.</summary>
        private string Queue()
        {
            int secondsLeft;
            int playing = Playing(out secondsLeft);
            StringBuilder page = new StringBuilder("<html><body>\n<table>\n"
                + "<tr><th>#</th><th>Length</th><th>Album / Title</th><th>Requested by</th></tr>\n");
            QueueRows(page, data.Tracks.Skip(playing + 1));
            page.Append("<tr><th colspan=\"4\">Recently played</th></tr>\n");
            QueueRows(page, data.Tracks.Take(playing).Reverse());
            return page.Append("</table>\n</body></html>\n").ToString();
        }

        private static void QueueRows(StringBuilder page, IEnumerable<Track> tracks)
        {
            int number = 1;
            foreach (Track track in tracks)
            {
                page.Append("<tr>\n<td><b>" + number++ + "</b></td>\n"
                    + "<td>" + track.Seconds / 60 + ":" + (track.Seconds % 60).ToString("00") + "</td>\n"
                    + "<td><a href=\"../../" + AlbumPage(track) + "\">\n"
                    + "<img border=\"0\" src=\"../../" + track.Cover + "\" width=\"55\" height=\"55\"></a></td>\n"
                    + "<td><b>&nbsp;" + track.Album + "</b>\n"
                    + "<br>&nbsp;" + track.Title + "<br></td>\n"
                    + "<td>\n&nbsp;\n"
                    + (string.IsNullOrEmpty(track.Requester) ? "<b>&nbsp;</b><i>System/Admin</i></td>\n"
                        : "<b>&nbsp;" + track.Requester + "</b><br>&nbsp;" + track.Comment + "</td>\n")
                    + "</tr>\n");
            }
        }

        private string Chat()
        {
            StringBuilder page = new StringBuilder("<html><body>\n<div class=\"center\"><b>Chat</b></div>\n");
            foreach (ChatLine line in data.Chat)
            {
                page.Append("<span class=\"nick\" title=\"Posted " + line.Posted.ToString("dd MMM yy - HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)
                    + "\">" + line.Author + ": </span><span class=\"msg\"  title=\"" + line.Author + "\">" + line.Text + "</span><br>\n");
            }
            return page.Append("</body></html>\n").ToString();
        }

        /// <summary>A chat line is kept only from a known user with the right chat password.</summary>
        private string Post(Dictionary<string, string> form, ref int status)
        {
            string username, userpw, comment;
            form.TryGetValue("username", out username);
            form.TryGetValue("userpw", out userpw);
            form.TryGetValue("comment", out comment);
            if (!data.Accounts.Any(a => a.Username == username && a.ChatPassword == userpw))
            {
                status = 403;
                return "<html><body>Not allowed to post</body></html>";
            }
            data.Chat.Add(new ChatLine { Posted = DateTime.Now, Author = username, Text = WebUtility.HtmlEncode(comment ?? "") });
            return "<html><body>Said</body></html>";
        }

        private string Login(Dictionary<string, string> form, ref string setCookie)
        {
            string username, password;
            form.TryGetValue("username", out username);
            form.TryGetValue("user_password", out password);
            if (!data.Accounts.Any(a => a.Username == username && a.Password == password))
                return "<html><body>Login Incorrect</body></html>";
            string sid = Guid.NewGuid().ToString("N");
            sessions[sid] = username;
            setCookie = "sid=" + sid + "; path=/";
            return "<html><body>Welcome, " + username + "</body></html>";
        }

        /// <summary>The chat's link carries the user's chat password, for a logged-in session only.</summary>
        private string About(string cookie)
        {
            string sid = (cookie ?? "").Split(';').Select(c => c.Trim()).Where(c => c.StartsWith("sid=")).Select(c => c.Substring(4)).FirstOrDefault();
            string username;
            if (sid == null || !sessions.TryGetValue(sid, out username))
                return "<html><body>About the station</body></html>";
            Account account = data.Accounts.First(a => a.Username == username);
            return "<html><body>About the station\n<a href=\"modules/ClearChat/undocked-files/input.php?username=" + username
                + "&userpw=" + account.ChatPassword + "\">Chat</a>\n</body></html>\n";
        }
    }
}
