/*
 * Calls each web client service against the fixture's station site, reached through the default
 * proxy: now playing, request queue, chat, login and chat send. Each helper hooks the service's
 * completed event to the callback of StationFixture.Wait before starting the call. Wait then pumps
 * the UI dispatcher until the event args arrive, or fails after ten seconds. Tests pick the track
 * that is playing by moving the site's Started time back. One test points the proxy at a closed
 * port, and Dispose restores both the time and the proxy.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DALTATO.WebClient;
using DALTATO.WebClient.Data;
using Xunit;
using static DALTATO.Tests.StationFixture;

namespace DALTATO.Tests
{
    [Collection("phone")]
    public class WebClientTests : IDisposable
    {
        private readonly StationFixture station;

        public WebClientTests(StationFixture station)
        {
            this.station = station;
            // Starting at now means each test sees the first track playing unless it moves the
            // time itself.
            station.Site.Started = DateTime.Now;
        }

        public void Dispose()
        {
            station.Site.Started = DateTime.Now;
            WebRequest.DefaultWebProxy = station.Proxy;
        }

        private static StreamingRequest NowPlaying()
        {
            // The handler is attached before GetAsync, so a completion raised during the call is
            // not missed.
            return Wait<NowPlayingInfoGetAsyncEventArgs>(done =>
            {
                NowPlayingInfo service = new NowPlayingInfo();
                service.GetAsyncCompleted += (s, e) => done(e);
                service.GetAsync();
            }).Request;
        }

        private static bool Login(UserAccount user)
        {
            return Wait<AccountServiceLoginAsyncEventArgs>(done =>
            {
                AccountService service = new AccountService();
                service.LoginAsyncCompleted += (s, e) => done(e);
                service.LoginAsync(user);
            }).Success;
        }

        private static bool Send(string message, UserAccount user)
        {
            return Wait<ChatServiceSendAsyncEventArgs>(done =>
            {
                ChatService service = new ChatService();
                service.SendAsyncCompleted += (s, e) => done(e);
                service.SendAsync(message, user);
            }).Success;
        }

        private static ChatServiceGetAsyncEventArgs Chat()
        {
            return Wait<ChatServiceGetAsyncEventArgs>(done =>
            {
                ChatService service = new ChatService();
                service.GetAsyncCompleted += (s, e) => done(e);
                service.GetAsync();
            });
        }

        private static RequestQueueInfoGetAsyncEventArgs Queue()
        {
            return Wait<RequestQueueInfoGetAsyncEventArgs>(done =>
            {
                RequestQueueInfo service = new RequestQueueInfo();
                service.GetAsyncCompleted += (s, e) => done(e);
                service.GetAsync();
            });
        }

        [Fact]
        public void NowPlayingReadsTheTrackItsRequesterAndComment()
        {
            StreamingRequest request = NowPlaying();

            Assert.Equal("Star Voyage", request.Track.Album);
            Assert.Equal("John Composer", request.Track.Artist);
            Assert.Equal("Main Title", request.Track.Title);
            // Duration counts down from the started time. The range allows for seconds spent
            // between setting Started and the request, out of the track's 200.
            Assert.InRange(request.Track.Duration, 195, 200);
            // The link is expected with &amp; left as it is in the page, not unescaped.
            Assert.Equal(Common.DALTATO_URL + "/modules.php?name=VG_Info&amp;question=Star_Voyage", request.Track.AlbumUrl);
            Assert.Equal(Common.DALTATO_URL + "/Images/Covers/Star_Voyage/cover_1.jpg", request.Track.AlbumArt);
            Assert.Equal("alice", request.Requester);
            Assert.Equal("for the night shift", request.Comment);
            Assert.False(request.IsRequestByAdmin);
        }

        [Fact]
        public void NowPlayingTellsATrackPlayedBySystemAdmin()
        {
            // 446 seconds puts the site 5 seconds into the third track, past the first two of 200
            // and 241 seconds.
            station.Site.Started = DateTime.Now.AddSeconds(-(200 + 241 + 5));

            StreamingRequest request = NowPlaying();

            Assert.Equal("Sandstorm", request.Track.Title);
            Assert.Equal("System/Admin", request.Requester);
            Assert.True(request.IsRequestByAdmin);
            Assert.Null(request.Comment);
        }

        [Fact]
        public void QueueListsTheRequestsToComeAndStopsAtThePlayedList()
        {
            // 205 seconds is 5 into the second track, so only the two requests after it are still
            // queued.
            station.Site.Started = DateTime.Now.AddSeconds(-205);

            var list = Queue().RequestList;

            Assert.Equal(new[] { "Desert Planet", "Mountain King" }, list.Select(r => r.Track.Album));
            Assert.Equal(new[] { "Sandstorm", "Summit" }, list.Select(r => r.Track.Title));
            // Queued tracks have not started, so their full lengths come back exactly.
            Assert.Equal(new[] { 185, 95 }, list.Select(r => r.Track.Duration));
            Assert.EndsWith(".com/modules.php?name=VG_Info&amp;question=Desert_Planet", list[0].Track.AlbumUrl);
            Assert.EndsWith(".com/Images/Covers/Desert_Planet/cover_1.jpg", list[0].Track.AlbumArt);
            Assert.True(list[0].IsRequestByAdmin);
            Assert.Equal("System/Admin", list[0].Requester);
            Assert.Equal("alice", list[1].Requester);
            Assert.Equal("turn it up", list[1].Comment);
        }

        [Fact]
        public void ChatTurnsSmileysIntoCodesAndStripsTags()
        {
            var chat = Chat().ChatList;

            Assert.Equal("bob", chat[0].Author);
            Assert.Equal("Evening all -smile-", chat[0].Message);
            Assert.Equal("Great track tonight", chat[1].Message);
            // The parsed time must fall within the last five minutes of the clock.
            Assert.InRange(chat[0].Timestamp, DateTime.Now.AddMinutes(-5), DateTime.Now);
        }

        [Fact]
        public void LoginKeepsTheSessionAndChatPasswordOrFails()
        {
            UserAccount user = new UserAccount { Username = "alice", Password = "secret" };
            Assert.True(Login(user));
            // A successful login fills the chat password and session cookie into the same
            // UserAccount object that was passed in.
            Assert.Equal("c4f3", user.UserPw);
            Assert.NotNull(user.SessionCookie);

            Assert.False(Login(new UserAccount { Username = "alice", Password = "wrong" }));
        }

        [Fact]
        public void SentLineShowsInTheChatAndOneWithoutChatPasswordIsRefused()
        {
            UserAccount user = new UserAccount { Username = "bob", Password = "hunter2" };
            Assert.True(Login(user));

            Assert.True(Send("anyone for a request?", user));
            Assert.Contains(Chat().ChatList, m => m.Author == "bob" && m.Message == "anyone for a request?");

            // This account has a guessed chat password and never logged in, so the post is refused
            // and nothing reaches the chat.
            Assert.False(Send("let me in", new UserAccount { Username = "bob", UserPw = "guess" }));
            Assert.DoesNotContain(Chat().ChatList, m => m.Message == "let me in");
        }

        [Fact]
        public void SiteDownGivesEmptyListsAndFailures()
        {
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            // Starting and then stopping the listener yields a loopback port with nothing
            // listening, so every request through this proxy fails to connect.
            closed.Start();
            closed.Stop();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port);

            // Each service turns the failure into an empty result, a zero duration or false rather
            // than an exception.
            Assert.Equal(0, NowPlaying().Track.Duration);
            Assert.Empty(Queue().RequestList);
            Assert.Empty(Chat().ChatList);
            Assert.False(Login(new UserAccount { Username = "alice", Password = "secret" }));
            Assert.False(Send("hello", new UserAccount { Username = "alice", UserPw = "c4f3" }));
        }
    }
}
