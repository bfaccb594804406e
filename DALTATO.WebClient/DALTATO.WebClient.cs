/*
 * Downloads pages from a streaming-soundtrack site and turns their HTML into chat messages and
 * request-queue entries with line-by-line regex scanning. ChatService and RequestQueueInfo each
 * create a Helper, subscribe to its download-completed event, parse the HTML in that callback and
 * then raise their own completed event on the UI dispatcher. Any parse exception is logged and
 * swallowed, so subscribers always get a list, which may be partial or empty. StreamingRequest
 * holds one parsed queue entry and raises a change notification from every setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using DALTATO.WebClient.Util;
using DALTATO.WebClient.Data;
using System.Globalization;
using System.Text;

namespace DALTATO.WebClient { 
	/// <summary>
	/// Fetches the chat view and posts new chat lines; results arrive only through
	/// GetAsyncCompleted and SendAsyncCompleted.
	/// </summary>
	public class ChatService {
        /// <summary>
        /// Marks the point in the chat HTML after which message spans begin; GetAsync reads nothing
        /// until this has matched.
        /// </summary>
        private static Regex fastForwardRegex = new Regex("<div class=\"center\"><b>.+</b></div>", RegexOptions.Singleline);
        /// <summary>
        /// Captures three groups: the posted time text, the nick before the colon, and the message
        /// HTML, taken lazily up to the first closing span.
        /// </summary>
        private static Regex messageRegex = new Regex("<span class=\"nick\" title=\"Posted ([^\"]+)\">([^:]+): </span><span class=\"[a-z]+\"  title=\"[^\"]+\">(.*?)</span>", RegexOptions.Singleline);
        /// <summary>
        /// Group 1 is the image source, which is looked up in ChatMessage.SMILEY_MAPPING to find
        /// replacement text.
        /// </summary>
        private static Regex smileyRegex = new Regex("<img src=\"([^\"]+)\"[^/]+/>", RegexOptions.Singleline);

        public event EventHandler<ChatServiceGetAsyncEventArgs> GetAsyncCompleted;

        public event EventHandler<ChatServiceSendAsyncEventArgs> SendAsyncCompleted;

        /// <summary>
        /// When set, GetAsync adds its username to the view URL; SendAsync takes its account as a
        /// parameter instead.
        /// </summary>
        public UserAccount LoginAccount { get; set; }

        /// <summary>
        /// Each call uses a fresh Helper and handler, so overlapping calls each raise their own
        /// completed event.
        /// </summary>
        public void GetAsync() {
            var helper = new Helper();
            helper.DownloadWebpageAsyncCompleted += (s, e) => {
                var messageList = new List<ChatMessage>();
                try {
                    using (var reader = new StringReader(e.Html)) {
                        // The reader is shared by every lookup that follows, and the loop relies
                        // on each match picking up where the previous one stopped.
                        var match = Helper.ForwardMatch(reader, fastForwardRegex);
                        if (match.Success) {
                            // Repeats until no further message span is found, adding one
                            // ChatMessage per match in page order.
                            do {
                                match = Helper.ForwardMatch(reader, messageRegex);
                                if (match != null && match.Success) {
                                    // Fallback timestamp kept when the posted text does not parse,
                                    // so a bad time does not drop the message.
                                    var postTime = new DateTime(1900, 1, 1);
                                    try {
                                        // Uses an en-US culture so English month abbreviations
                                        // parse whatever the device culture is.
                                        postTime = DateTime.ParseExact(match.Groups[1].Value, "dd MMM yy - HH:mm:ss", new CultureInfo("en-US"));
                                    } catch (Exception ex) {
                                        Helper.Debug(ex);
                                    }
                                    var author = match.Groups[2].Value;
                                    var message = match.Groups[3].Value;

                                    //parse smiley
                                    var smileyMatches = smileyRegex.Matches(message);
                                    // Walks the matches from last to first so that splicing text
                                    // into the string leaves the indexes of earlier matches valid.
                                    for (var i = smileyMatches.Count - 1; i >= 0; i--) {
                                        var smileyMatch = smileyMatches[i];
                                        var smileySrc = smileyMatch.Groups[1].Value;
                                        // Takes the first mapping whose value occurs anywhere in
                                        // the image source; none found gives null.
                                        var mapped = (from item in ChatMessage.SMILEY_MAPPING where smileySrc.Contains(item.Value) select item.Key).FirstOrDefault();
                                        // An unmapped smiley becomes an empty string, so the image
                                        // is removed from the text.
                                        if (mapped == null) mapped = "";
                                        message = message.Substring(0, smileyMatch.Index) + mapped + message.Substring(smileyMatch.Index + smileyMatch.Value.Length);
                                    }

                                    // Strips the remaining HTML tags after the smileys have been
                                    // replaced, leaving plain text.
                                    message = Helper.StripTagsRegexCompiled(message);
                                    messageList.Add(new ChatMessage { Timestamp = postTime, Author = author, Message = message });
                                }
                            } while (match != null && match.Success);
                        }
                    }

                } catch (Exception ex) {
                    Helper.Debug(ex);
                }
                // Runs even after an exception, so subscribers receive whatever messages were
                // parsed before the failure.
                OnGetAsyncCompleted(new ChatServiceGetAsyncEventArgs(messageList));
            };
            // Adding the current tick count makes each request URL different, so a cached copy of
            // the page is not reused.
            var url = "http://www.streamingsoundtracks.com/modules/ClearChat/block-files/view.php?rand=" + DateTime.Now.Ticks;
            if (LoginAccount != null) url += "&username=" + HttpUtility.UrlEncode(LoginAccount.Username);
            helper.DownloadWebpageAsync(url);
        }

        /// <summary>
        /// Sends the username, password and comment as URL-encoded form fields together with the
        /// user's session cookie.
        /// </summary>
        public void SendAsync(string message, UserAccount user) {
            var formData = "username=" + HttpUtility.UrlEncode(user.Username) + "&userpw=" + HttpUtility.UrlEncode(user.UserPw) + "&comment=" + HttpUtility.UrlEncode(message) + "&submit=Say";
            // The form string is converted to ISO-8859-1 bytes before posting.
            Helper.PostToWeb(new Uri("http://www.streamingsoundtracks.com/modules/ClearChat/undocked-files/input.php"), Encoding.GetEncoding("ISO-8859-1").GetBytes(formData), true, user.SessionCookie, (responseString, cookie) => {
                // Success means only that a response came back (non-null); the response body is
                // not inspected.
                if (responseString == null) {
                    OnSendAsyncCompleted(new ChatServiceSendAsyncEventArgs(false));
                } else {
                    OnSendAsyncCompleted(new ChatServiceSendAsyncEventArgs(true));
                }
            });
        }

        /// <summary>
        /// Copying the handler to a local means a subscriber removed after the null check is still
        /// called instead of causing a null reference, and BeginInvoke queues the call on the UI
        /// thread instead of running it on the download thread.
        /// </summary>
        protected virtual void OnGetAsyncCompleted(ChatServiceGetAsyncEventArgs e) {
            var handler = this.GetAsyncCompleted;
            if (handler != null) {
                Deployment.Current.Dispatcher.BeginInvoke(() => handler(this, e));
            }
        }

        /// <summary>
        /// Same dispatch pattern as OnGetAsyncCompleted, for send results.
        /// </summary>
        protected virtual void OnSendAsyncCompleted(ChatServiceSendAsyncEventArgs e) {
            var handler = this.SendAsyncCompleted;
            if (handler != null) {
                Deployment.Current.Dispatcher.BeginInvoke(() => handler(this, e));
            }
        }

    }

    /// <summary>
    /// Carries the parsed chat messages; the list is handed over directly, not copied.
    /// </summary>
    public class ChatServiceGetAsyncEventArgs : EventArgs {
        public List<ChatMessage> ChatList { get; set; }

        public ChatServiceGetAsyncEventArgs(List<ChatMessage> list) {
            this.ChatList = list;
        }

    }

    /// <summary>
    /// Carries only whether the post got a response.
    /// </summary>
    public class ChatServiceSendAsyncEventArgs : EventArgs {
        public bool Success { get; set; }

        public ChatServiceSendAsyncEventArgs(bool Success) {
            this.Success = Success;
        }

    }

    /// <summary>
    /// Fetches the request queue page and parses each entry into a StreamingRequest.
    /// </summary>
    public class RequestQueueInfo {
        public event EventHandler<RequestQueueInfoGetAsyncEventArgs> GetAsyncCompleted;

        public void GetAsync() {
            var helper = new Helper();
            helper.DownloadWebpageAsyncCompleted += (s, e) => {
                var list = new List<StreamingRequest>();
                try {
                    using (var reader = new StringReader(e.Html)) {
                        var tableFound = false;
                        // Reads line by line until one contains ALBUM in any letter case; the rows
                        // after that header are parsed below.
                        do {
                            var line = reader.ReadLine();
                            if (line == null) {
                                break;
                            } else if (line.ToUpper().Contains("ALBUM")) {
                                tableFound = true;
                                break;
                            }
                        } while (reader.Peek() > -1);

                        if (!tableFound) {
                            // Thrown to reach the outer catch, which delivers an empty list.
                            throw new Exception("table header not found");
                        } else {
                            Helper.Debug("table header located, proceed to request list");
                            // Request numbers should rise down the list; a drop marks its end.
                            var prevRequestNum = 0;
                            do {
                                var currentRequestNum = 0;
                                // Each request number sits in bold; the field blocks that follow
                                // must run in this order because each one continues from where the
                                // reader now stands.
                                var match = Helper.ForwardMatch(reader, new Regex("<b>([0-9]+)</b>", RegexOptions.Singleline));
                                if (match != null && match.Groups.Count == 2) {
                                    currentRequestNum = int.Parse(match.Groups[1].Value);
                                    Helper.Debug("currentRequestNum=" + currentRequestNum);
                                }

                                // Example: after entries 1, 2 and 3, a following 1 ends parsing.
                                // When no number is found, currentRequestNum stays 0, which also
                                // ends the loop once a positive number has been read.
                                if (currentRequestNum < prevRequestNum) {
                                    Helper.Debug("request list ended");
                                    break;
                                }

                                var request = new StreamingRequest { Track = new Soundtrack() };

                                //duration
                                {
                                    // Takes the first minutes:seconds text after the request
                                    // number.
                                    var match2 = Helper.ForwardMatch(reader, new Regex("([0-9]+:[0-9]+)", RegexOptions.Singleline));
                                    if (match2 != null && match2.Groups.Count == 2) {
                                        var durationStr = match2.Groups[1].Value.Split(':');
                                        if (durationStr.Length != 2) {
                                            Helper.Debug("Invalid duration format " + match2.Groups[1].Value);
                                        } else {
                                            // For example, 3:25 gives 3 * 60 + 25 = 205. A value
                                            // too large for int makes int.Parse throw, and the
                                            // outer catch then ends parsing.
                                            request.Track.Duration = int.Parse(durationStr[0]) * 60 + int.Parse(durationStr[1]);
                                        }
                                        Helper.Debug("request.Track.Duration=" + request.Track.Duration);
                                    } else {
                                        Helper.Debug("duration not found");
                                    }
                                }

                                //album url
                                {
                                    // Relative links are turned into absolute ones by dropping the
                                    // two parent-directory segments and prefixing the site root.
                                    var match2 = Helper.ForwardMatch(reader, new Regex("<a href=\"../../([^\"]+)\"", RegexOptions.Singleline));
                                    if (match2 != null && match2.Groups.Count == 2) {
                                        request.Track.AlbumUrl = "http://www.streamingsoundtracks.com/" + match2.Groups[1].Value;
                                        Helper.Debug("request.Track.AlbumUrl=" + request.Track.AlbumUrl);
                                    }
                                }

                                //album art
                                {
                                    var match2 = Helper.ForwardMatch(reader, new Regex("<img border=\"0\" src=\"../../([^\"]+)\"", RegexOptions.Singleline));
                                    if (match2 != null && match2.Groups.Count == 2) {
                                        request.Track.AlbumArt = "http://www.streamingsoundtracks.com/" + match2.Groups[1].Value;
                                        Helper.Debug("request.Track.AlbumArt=" + request.Track.AlbumArt);
                                    }
                                }

                                //album name
                                {
                                    var match2 = Helper.ForwardMatch(reader, new Regex("<b>&nbsp;([^<]+)</b>", RegexOptions.Singleline));
                                    if (match2 != null && match2.Groups.Count == 2) {
                                        request.Track.Album = match2.Groups[1].Value;
                                        Helper.Debug("request.Track.Album=" + request.Track.Album);
                                    }
                                }

                                //track name
                                {
                                    // The first group is the text after the non-breaking space up
                                    // to the next tag.
                                    var match2 = Helper.ForwardMatch(reader, new Regex("&nbsp;([^<]+).+</td>", RegexOptions.Singleline));
                                    if (match2 != null && match2.Groups.Count == 2) {
                                        request.Track.Title = match2.Groups[1].Value;
                                        Helper.Debug("request.Track.Title=" + request.Track.Title);
                                    }
                                }

                                // Skips two lines so that the next line read is the requester
                                // line.
                                reader.ReadLine();
                                reader.ReadLine();

                                //status
                                var line = reader.ReadLine();
                                if (line == null) {
                                    Helper.Debug("unexpected end when parsing requester");
                                    break;
                                }

                                // Admin requests carry a fixed marker, so no requester name or
                                // comment is parsed for them.
                                if (line.Contains("<b>&nbsp;</b><i>System/Admin</i>")) {
                                    request.Requester = "System/Admin";
                                    request.IsRequestByAdmin = true;
                                } else {
                                    // First layout: the name is followed only by trailing
                                    // whitespace at the end of the line, and the comment sits on
                                    // the next line after a line break.
                                    var match2 = new Regex("<b>&nbsp;([^<]+)[ \t]+$", RegexOptions.Singleline).Match(line);
                                    if (match2.Success && match2.Groups.Count == 2) {
                                        request.Requester = match2.Groups[1].Value.Trim();
                                        line = reader.ReadLine();
                                        if (line == null) {
                                            Helper.Debug("unexpected end when parsing requester");
                                            break;
                                        }
                                        match2 = new Regex("<br>&nbsp;([^<]+)", RegexOptions.Singleline).Match(line);
                                        if (match2.Success && match2.Groups.Count == 2) request.Comment = match2.Groups[1].Value.Trim();
                                    } else {
                                        // Second layout: the name and the comment share the line,
                                        // with the comment possibly empty.
                                        match2 = new Regex("<b>&nbsp;([^<]+)[ \t]*</b><br>&nbsp;([^<]*)", RegexOptions.Singleline).Match(line);
                                        if (match2.Success && match2.Groups.Count == 3) {
                                            request.Requester = match2.Groups[1].Value.Trim();
                                            request.Comment = match2.Groups[2].Value.Trim();
                                        }
                                    }

                                    // Empty strings become null, so "no requester" and "no
                                    // comment" always show up as null.
                                    if (request.Requester != null && request.Requester.Length == 0) request.Requester = null;
                                    if (request.Comment != null && request.Comment.Length == 0) request.Comment = null;
                                }

                                Helper.Debug("Requester=" + request.Requester);
                                Helper.Debug("Comment=" + request.Comment);

                                // Updated only after a request has been fully parsed; an early
                                // break leaves the partial request out of the list.
                                prevRequestNum = currentRequestNum;
                                list.Add(request);
                            } while (reader.Peek() > -1);
                        }
                    }

                } catch (Exception ex) {
                    Helper.Debug(ex);
                }
                // Delivered even on failure, with the requests collected so far.
                OnGetAsyncCompleted(new RequestQueueInfoGetAsyncEventArgs(list));
            };
            helper.DownloadWebpageAsync("http://www.streamingsoundtracks.com/modules/Queue_Played/Queue_Played-gen.php?rand=" + DateTime.Now.Ticks);
        }

        /// <summary>
        /// Raises the event on the UI dispatcher, using the same local-copy pattern as ChatService.
        /// </summary>
        protected virtual void OnGetAsyncCompleted(RequestQueueInfoGetAsyncEventArgs e) {
            var handler = this.GetAsyncCompleted;
            if (handler != null) {
                Deployment.Current.Dispatcher.BeginInvoke(() => handler(this, e));
            }
        }
    }

    /// <summary>
    /// Carries the parsed queue; the list reference is passed on as is.
    /// </summary>
    public class RequestQueueInfoGetAsyncEventArgs : EventArgs {
        public List<StreamingRequest> RequestList { get; set; }

        public RequestQueueInfoGetAsyncEventArgs(List<StreamingRequest> request) {
            this.RequestList = request;
        }

    }

}

namespace DALTATO.WebClient.Data { 
	/// <summary>
	/// One queue entry. Every setter stores the value and calls NotifyPropertyChanged with the
	/// property's name, even when the value has not changed.
	/// </summary>
	public class StreamingRequest : BaseData {
        private Soundtrack _Track;
        /// <summary>
        /// RequestQueueInfo fills the Soundtrack's duration, album URL, album art, album and title
        /// fields as it parses.
        /// </summary>
        public Soundtrack Track {
            get { return _Track; }
            set {
                _Track = value;
                NotifyPropertyChanged("Track");
            }
        }

        private string _Requester;
        /// <summary>
        /// Null when no name was parsed; "System/Admin" for admin requests.
        /// </summary>
        public string Requester {
            get { return _Requester; }
            set {
                _Requester = value;
                NotifyPropertyChanged("Requester");
            }
        }

        private bool _IsRequestByAdmin;
        /// <summary>
        /// Set to true only when the admin marker line is found.
        /// </summary>
        public bool IsRequestByAdmin {
            get { return _IsRequestByAdmin; }
            set {
                _IsRequestByAdmin = value;
                NotifyPropertyChanged("IsRequestByAdmin");
            }
        }

        private string _Comment;
        /// <summary>
        /// Null when the comment is missing or empty.
        /// </summary>
        public string Comment {
            get { return _Comment; }
            set {
                _Comment = value;
                NotifyPropertyChanged("Comment");
            }
        }

        private string _Other;
        public string Other {
            get { return _Other; }
            set {
                _Other = value;
                NotifyPropertyChanged("Other");
            }
        }

    }
}
