/*
 * Scrapes the station's now-playing page into a Soundtrack and a StreamingRequest and delivers
 * them through GetAsyncCompleted. GetAsync downloads the page through a Helper instance, then
 * reads the HTML in one forward pass, looking in turn for a cover marker, a song-info marker, a
 * countdownTime line and a request-by marker. Each search continues from where the previous one
 * stopped, so their order must match the page order. A missing marker consumes the rest of the
 * page, so every later section is then not found either. Any exception stops the parse, but the
 * partly filled request is still reported on the UI dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Text.RegularExpressions;
using DALTATO.WebClient.Util;
using System.Windows.Threading;
using DALTATO.WebClient.Data;

namespace DALTATO.WebClient
{
    /// <summary>
    /// Wraps the parsed StreamingRequest. Its Track is the Soundtrack filled during the same parse.
    /// </summary>
    public class NowPlayingInfoGetAsyncEventArgs : EventArgs
    {
        private StreamingRequest _request;
        public StreamingRequest Request
        {
            get
            {
                return _request;
            }
            set
            {
                _request = value;
            }
        }
        public NowPlayingInfoGetAsyncEventArgs(StreamingRequest request)
        {
            _request = request;
        }
    }
    public class NowPlayingInfo
    {
        //
        // GetAsync
        //
        public event EventHandler<NowPlayingInfoGetAsyncEventArgs> GetAsyncCompleted;
        /// <summary>
        /// Each call creates its own Helper and subscribes before starting the download, so the
        /// handler is in place when the completion event fires.
        /// </summary>
        public void GetAsync()
        {
            var helper = new Helper();
            helper.DownloadWebpageAsyncCompleted += new EventHandler<HelperDownloadWebpageEventArgs>((s, e) =>
            {
                // Both objects are created before parsing starts, so whatever was parsed before an
                // exception is still delivered.
                Soundtrack track = new Soundtrack(); 
                StreamingRequest request = new StreamingRequest() { Track = track };
                
                try
                {
                    // StringReader throws on null Html, which is what a failed download delivers.
                    // The catch below then lets an empty request be reported.
                    using (StringReader reader = new StringReader(e.Html))
                    {
                        bool found = false;
                        //
                        // Album Cover
                        //
                        // Album Cover START
                        // <td width="110" height="110"><a href="modules.php?name=VG_Info&amp;question=Beyond_Good_and_Evil__33_" title="Beyond Good and Evil [33]">
                        // <img src="Images/Covers/Beyond_Good_and_Evil__33_/cover_1.jpg" width="110" height="110" alt="Album Cover" class="vgcimg"></a>
                        // </td>
                        // Album Cover END
                        do
                        {
                            // Reads lines until one contains the marker, comparing upper-cased
                            // text so letter case in the page does not matter. If the marker never
                            // appears, the reader is left at the end.
                            string cur = reader.ReadLine();
                            if (cur == null)
                                break;

                            if (cur.ToUpper().Contains("ALBUM COVER START"))
                            {
                                found = true;
                                break;
                            }

                        } while (reader.Peek() != -1);
                        if (found)
                        {
                            // Skips the line right after the marker (the td line in the sample),
                            // then expects the anchor on the next line and the img on the one
                            // after. This depends on the exact line layout shown above.
                            reader.ReadLine();
                            string line = reader.ReadLine();
                            if (line != null)
                            {
                                // Takes the href value up to its closing quote and requires a
                                // space after it. In the sample this captures
                                // modules.php?name=VG_Info&amp;question=..., which is then
                                // prefixed with the base URL and a slash; the &amp; entity is kept
                                // as it is.
                                var rgx = new Regex("<a href=\"([^\"\r\n]+)\" .*", RegexOptions.Compiled);
                                var match = rgx.Match(line.Trim());
                                if (match.Success && match.Groups.Count == 2)
                                {
                                    track.AlbumUrl = Common.DALTATO_URL + "/" + match.Groups[1].Value;
                                }
                            }
                            Helper.Debug("track.AlbumUrl=" + track.AlbumUrl);
                            
                            line = reader.ReadLine();
                            if (line != null)
                            {
                                var rgx = new Regex("<img src=\"([^\"\r\n]+)\" .*", RegexOptions.Compiled);
                                var match = rgx.Match(line.Trim());
                                if (match.Success && match.Groups.Count == 2)
                                {
                                    track.AlbumArt = match.Groups[1].Value;
                                    if (track.AlbumArt != null && track.AlbumArt.Length > 0)
                                    {
                                        track.AlbumArt = Common.DALTATO_URL + "/" + track.AlbumArt;
                                    }
                                }
                            }
                            Helper.Debug("track.AlbumArt=" + track.AlbumArt);
                        }

                        //
                        // Track info
                        //
                        // Cell START
                        // <td bgcolor="#243430" align="center"><b>Album Name</b></td>
                        // Cell END
                        found = false;
                        do
                        {
                            string cur = reader.ReadLine();
                            if (cur == null)
                                break;

                            if (cur.ToUpper().Contains("SONG INFO CELL START"))
                            {
                                found = true;
                                break;
                            }

                        } while (reader.Peek() != -1);
                        if (found)
                        {
                            // Skips two lines after the song-info marker. The third line must
                            // contain a modules.php link, otherwise album, artist and title stay
                            // unset.
                            reader.ReadLine();
                            reader.ReadLine();
                            string line = reader.ReadLine();
                            if (line != null && line.ToUpper().Contains("MODULES.PHP"))
                            {
                                // Expects the album link text, some non-tag text, the artist link
                                // text, a br tag, and then the title text up to the next tag.
                                // Groups 1, 2 and 3 are album, artist and title.
                                var rgx = new Regex(@"<a[^>]+>([^<]+)</a>[^<]+<a[^>]+>([^<]+)</a><br>([^<]+)", RegexOptions.Compiled);
                                var match = rgx.Match(line); 
                                if (match.Success && match.Groups.Count == 4)
                                {
                                    track.Album = match.Groups[1].Value.Trim();
                                    track.Artist = match.Groups[2].Value.Trim();
                                    track.Title = match.Groups[3].Value.Trim();
                                    // Drops the last character of the trimmed title and trims
                                    // again. For example, a captured title of "Song -" becomes
                                    // "Song".
                                    track.Title = track.Title.Substring(0, track.Title.Length - 1).Trim();
                                    Helper.Debug("track.Album=" + track.Album);
                                    Helper.Debug("track.Artist=" + track.Artist);
                                    Helper.Debug("track.Title=" + track.Title);
                                }
                            }
                        }
                        //
                        // Duration
                        //
                        // var countdownTime = 128;
                        //
                        // aspnet_chat.DisplayCountdown('m1', countdownTime);
                        // aspnet_chat.DisplayCountdown('m2', countdownTime);
                        //
                        found = false;
                        string str = null;
                        do
                        {
                            string cur = reader.ReadLine();
                            if (cur == null)
                                break;

                            // Takes the first line that mentions countdownTime in any letter case.
                            // In the sample that is the var declaration, not the later
                            // DisplayCountdown calls.
                            if (cur.ToUpper().Contains("COUNTDOWNTIME"))
                            {
                                found = true;
                                str = cur;
                                break;
                            }

                        } while (reader.Peek() != -1);
                        if (found && str != null)
                        {
                            // Reads the digits after the first "= " in that line, so the sample
                            // "var countdownTime = 128;" gives 128. A number too large for int
                            // makes int.Parse throw, and the catch below handles it.
                            var rgx = new Regex("= ([0-9]+)", RegexOptions.Compiled);
                            var match = rgx.Match(str);
                            if (match.Success && match.Groups.Count == 2)
                            {
                                track.Duration = int.Parse(match.Groups[1].Value);
                            }
                            Helper.Debug("track.Duration=" + track.Duration);
                        }

                        //
                        // Request by
                        //
                        found = false;
                        do
                        {
                            string cur = reader.ReadLine();
                            if (cur == null)
                                break;

                            if (cur.ToUpper().Contains("REQUEST BY:"))
                            {
                                found = true;
                                break;
                            }

                        } while (reader.Peek() != -1);
                        if (found)
                        {
                            // The requester is on the line after the marker, in one of three
                            // shapes: an admin tag, a plain entry closed by </div>, or a name
                            // whose comment follows a link on the next line.
                            string line = reader.ReadLine();
                            if (line.Contains("</b><i>System/Admin</i>"))
                            {
                                request.Requester = "System/Admin";
                                request.IsRequestByAdmin = true;
                            }
                            else if (line.Contains("</div>"))
                            {
                                // Splits on every hyphen, so the requester is the text before the
                                // first hyphen and the comment is only the text between the first
                                // and second. For example, "name - hi - there</div>" gives "name"
                                // and "hi".
                                string[] splitLine = line.Split(new char[]{'-'});
                                request.Requester = splitLine[0].Replace("</div>", "").Trim();
                                if (splitLine.Length > 1)
                                {
                                    request.Comment = splitLine[1].Replace("</div>", "").Trim();
                                }
                            }
                            else 
                            {
                                // In this shape the whole trimmed line is the requester, and the
                                // comment comes from the following line: the text after "</a> - "
                                // up to the next tag.
                                request.Requester = line.Trim();
                                line = reader.ReadLine();
                                var rgx = new Regex("</a> - ([^<]+)", RegexOptions.Compiled);
                                var match = rgx.Match(line);
                                if (match.Success && match.Groups.Count == 2)
                                {
                                    request.Comment = match.Groups[1].Value.Trim();
                                }
                            }
                            Helper.Debug("request.Requester=" + request.Requester);
                            Helper.Debug("request.Comment=" + request.Comment);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Helper.Debug(ex);
                }
                // Runs after both a finished parse and a caught exception, so subscribers get a
                // result for every download completion, possibly with empty fields.
                OnGetAsyncCompleted(new NowPlayingInfoGetAsyncEventArgs (request));
            });
            // Appending the current tick count makes each URL different, so a cached copy of the
            // page is not returned.
            helper.DownloadWebpageAsync(Common.DALTATO_URL + "/playing.php?rand=" + DateTime.Now.Ticks);
        }
        /// <summary>
        /// Copies the handler to a local before the null check and queues the call on the UI
        /// dispatcher instead of invoking it on the thread that delivered the download result.
        /// </summary>
        protected virtual void OnGetAsyncCompleted(NowPlayingInfoGetAsyncEventArgs e)
        {
            EventHandler<NowPlayingInfoGetAsyncEventArgs> handler = GetAsyncCompleted;
            if (handler != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    handler(this, e);
                });
            }
        }

    }
}
