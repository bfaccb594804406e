/*
 * Drives the phone app through its pages against the shared station site. Each test starts with a
 * new Deployment and a new App, then reads App.DB and App.ViewModel. Start stores the login and
 * refresh settings, navigates the frame to the main page and pumps the UI dispatcher until no
 * download is shown. The site's Started time picks which track is playing. Some tests move that
 * time or point the proxy elsewhere, and Dispose puts both back. Private timers of the view model
 * are read by reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Threading;
using DALTATO.Phone;
using DALTATO.Phone.Model.DAO;
using DALTATO.Phone.Model.VO;
using DALTATO.Phone.View;
using DALTATO.Phone.ViewModels;
using Microsoft.Phone.Shell;
using Xunit;
using static DALTATO.Tests.StationFixture;

namespace DALTATO.Tests
{
    /// <summary>The phone app as App joins it, each test on a fresh UI thread queue and view model.</summary>
    [Collection("phone")]
    public class PhoneTests : IDisposable
    {
        private readonly StationFixture station;
        /// <summary>
        /// A frame of its own for each test. Navigate joins App's namespace to the URI with the
        /// slashes made dots, so "/MainPage.xaml" becomes the MainPage class under that namespace.
        /// </summary>
        private readonly NavigationService frame = new NavigationService();
        private readonly SettingsDAO settings;

        public PhoneTests(StationFixture station)
        {
            this.station = station;
            // Setting Started to now puts the site back at the start of its first track.
            station.Site.Started = DateTime.Now;
            // The new deployment brings an empty dispatcher queue, so work left by an earlier test
            // is not run here. It is set before new App because a DispatcherTimer takes the
            // current dispatcher when it is created.
            Deployment.Current = new Deployment();
            new App();
            settings = new SettingsDAO(App.DB);
        }

        public void Dispose()
        {
            station.Site.Started = DateTime.Now;
            WebRequest.DefaultWebProxy = station.Proxy;
        }

        /// <summary>
        /// Pump gives up after ten seconds, and the assertion then fails the test rather than
        /// returning a page whose loads never finished.
        /// </summary>
        private MainPage Start(string username, string password)
        {
            settings.Save(new SettingItem { Name = "USERNAME", Value = username });
            settings.Save(new SettingItem { Name = "PASSWORD", Value = password });
            settings.Save(new SettingItem { Name = "CHAT_REFRESH", Value = "15" });
            frame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            Assert.True(Pump(() => !App.ViewModel.IsDownloadIndicatorVisible));
            return (MainPage)frame.Content;
        }

        private static ApplicationBarIconButton SendButton(MainPage page)
        {
            // Item 2 is the one whose bar carries the single send button. Single also fails if
            // there is more or less than one.
            page.MainPanorama.Swipe(2);
            return page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Single();
        }

        private static TimeSpan Interval(string timer)
        {
            // The field is looked up by its name. A renamed field makes GetField give null, and
            // the next line then throws.
            FieldInfo field = typeof(MainViewModel).GetField(timer, BindingFlags.Instance | BindingFlags.NonPublic);
            return ((DispatcherTimer)field.GetValue(App.ViewModel)).Interval;
        }

        [Fact]
        public void MainPageLoadsTheStationAndLogsIn()
        {
            MainPage page = Start("alice", "secret");

            // These values come from the site's station.json with Started at now: the first track
            // playing, then three requests in the queue.
            Assert.Equal("Star Voyage", App.ViewModel.NowPlaying.Track.Album);
            Assert.Equal(new[] { "Ocean Deep", "Desert Planet", "Mountain King" }, App.ViewModel.RequestQueueList.Select(r => r.Track.Album));
            Assert.Contains(App.ViewModel.ChatList, m => m.Message == "Evening all -smile-");
            Assert.Equal("Your are logged in", App.ViewModel.Message);
            Assert.True(SendButton(page).IsEnabled);
        }

        [Fact]
        public void WrongPasswordFailsAndNoUsernameMakesNoAttempt()
        {
            MainPage page = Start("alice", "wrong");
            Assert.Equal("Login failed", App.ViewModel.Message);
            Assert.False(SendButton(page).IsEnabled);

            new App();
            // With an empty username no login is tried. Message stays null and sending stays off,
            // while the queue still loads its three requests.
            page = Start("", "");
            Assert.Null(App.ViewModel.Message);
            Assert.False(App.ViewModel.IsEnableChatSend);
            Assert.Equal(3, App.ViewModel.RequestQueueList.Count);
        }

        [Fact]
        public void SendFromTheChatItemPostsClearsAndReloadsOrKeepsTheText()
        {
            MainPage page = Start("bob", "hunter2");
            page.txtChatMessage.Text = "sent from the phone";
            SendButton(page).PerformClick();
            Assert.True(Pump(() => App.ViewModel.ChatList.Any(m => m.Message == "sent from the phone")));
            Assert.Equal("", page.txtChatMessage.Text);

            // A wrong chat password makes the site refuse the post. The text is then kept for
            // another try, and the box must not be left disabled.
            App.ViewModel.User.UserPw = "stale";
            page.txtChatMessage.Text = "not kept";
            SendButton(page).PerformClick();
            Assert.True(Pump(() => App.ViewModel.Message == "Message send failed"));
            Assert.Equal("not kept", page.txtChatMessage.Text);
            Assert.True(page.txtChatMessage.IsEnabled);
        }

        [Fact]
        public void SettingsStoredOnTheSettingPageTakeEffectBackOnTheMainPage()
        {
            MainPage page = Start("", "");
            // The menu item navigates the frame to the setting page, whose DataContext is read
            // below.
            page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>().Single(m => m.Text == "Settings").PerformClick();

            SettingViewModel form = (SettingViewModel)((SettingPage)frame.Content).DataContext;
            Assert.Equal(15, form.ChatRefreshSeconds);
            form.LoginNickname = "alice";
            form.LoginPassword = "secret";
            form.ChatRefreshSeconds = 20;
            // GoBack calls OnNavigatedFrom on the setting page, then OnNavigatedTo and Loaded on
            // the main page. The stored password and the refresh of 20 are therefore in place when
            // it returns. The login finishes only as the dispatcher runs.
            frame.GoBack();

            Assert.Same(page, frame.Content);
            Assert.Equal("secret", settings.LoadValue(SettingItem.SETTING.PASSWORD));
            Assert.Equal(20, App.ViewModel.ChatRefreshTime);
            Assert.True(Pump(() => App.ViewModel.Message == "Your are logged in"));
        }

        [Fact]
        public void SwipingToTheChatItemShowsTheBarWithSend()
        {
            MainPage page = Start("", "");
            Assert.Empty(page.ApplicationBar.Buttons);

            page.MainPanorama.Swipe(2);
            Assert.Equal("send", page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Single().Text);
            page.MainPanorama.Swipe(1);
            Assert.Empty(page.ApplicationBar.Buttons);
        }

        [Fact]
        public void ThankYouOpensTheStationsSite()
        {
            MainPage page = Start("", "");
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Clicking the button writes the link it opens to the console, so the output is caught
            // here. The finally step puts the console back even if the click throws.
            Console.SetOut(output);
            try
            {
                page.btnThankyou.PerformClick();
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Matches(@"^browser opens http://www\.\w+\.example/\s*$", output.ToString());
        }

        [Fact]
        public void CountdownTicksTheTrackDownAndStopsAtZero()
        {
            MainPage page = Start("", "");
            App.ViewModel.NowPlaying.Track.Duration = 2;
            // A done that never holds makes Run just work the queue for 3.5 seconds. That leaves
            // room for more than the two steps down from 2, so the test checks that the count
            // stops at 0 and does not go negative.
            Deployment.Current.Dispatcher.Run(() => false, TimeSpan.FromSeconds(3.5));
            Assert.Equal(0, App.ViewModel.NowPlaying.Track.Duration);
        }

        [Fact]
        public void NowPlayingReloadsTenSecondsBeforeTheEndOrAtEightOrThirty()
        {
            App.ViewModel.LoadNowPlaying();
            Assert.True(Pump(() => !App.ViewModel.IsDownloadIndicatorVisible));
            // At the start of the first track, the timer is set to ten seconds before its end, for
            // example 200 - 10 = 190.
            Assert.Equal(App.ViewModel.NowPlaying.Track.Duration - 10, Interval("nowPlayingRefreshTimer").TotalSeconds);

            // The first track lasts about 200 seconds, so 192 seconds in, about 8 remain (7 if a
            // second passes). That is under ten, and the timer waits the remaining time itself.
            station.Site.Started = DateTime.Now.AddSeconds(-192);
            App.ViewModel.LoadNowPlaying();
            Assert.True(Pump(() => !App.ViewModel.IsDownloadIndicatorVisible));
            Assert.InRange(App.ViewModel.NowPlaying.Track.Duration, 7, 8);
            Assert.Equal(App.ViewModel.NowPlaying.Track.Duration, Interval("nowPlayingRefreshTimer").TotalSeconds);

            // A page without the countdown gives no duration.
            TcpListener blank = new TcpListener(IPAddress.Loopback, 0);
            blank.Start();
            // A one-shot server: it reads the request's header lines up to the blank one, answers
            // 200 with an empty body, and closes the listener.
            Task.Run(() =>
            {
                using (TcpClient client = blank.AcceptTcpClient())
                {
                    StreamReader request = new StreamReader(client.GetStream());
                    while (!string.IsNullOrEmpty(request.ReadLine()))
                    {
                    }
                    client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                }
                blank.Stop();
            });
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)blank.LocalEndpoint).Port);
            App.ViewModel.LoadNowPlaying();
            Assert.True(Pump(() => !App.ViewModel.IsDownloadIndicatorVisible));
            Assert.Equal(0, App.ViewModel.NowPlaying.Track.Duration);
            // An empty page gives a duration of 0, and the reload falls back to 30 seconds.
            Assert.Equal(30, Interval("nowPlayingRefreshTimer").TotalSeconds);
        }

        [Fact]
        public void ChatRefreshDefaultsToFifteenAndZeroOrUnparsableMakesNoRequest()
        {
            // With the setting deleted, loading writes the default "15" back and sets the chat
            // timer to 15 seconds.
            settings.Delete("CHAT_REFRESH");
            App.ViewModel.LoadChatList();
            Assert.Equal("15", settings.LoadValue(SettingItem.SETTING.CHAT_REFRESH));
            Assert.True(Pump(() => App.ViewModel.ChatList.Count > 0));
            Assert.Equal(15, Interval("chatRefreshTimer").TotalSeconds);

            App.ViewModel.ChatRefreshTime = 0;
            App.ViewModel.LoadChatList();
            // A refresh time of 0 means no request, so the download indicator never shows.
            Assert.False(App.ViewModel.IsDownloadIndicatorVisible);

            settings.Save(new SettingItem { Name = "CHAT_REFRESH", Value = "abc" });
            App.ViewModel.ChatRefreshTime = -1;
            App.ViewModel.LoadChatList();
            // The saved "abc" cannot be parsed and leaves a refresh time of 0, again with no
            // request.
            Assert.Equal(0, App.ViewModel.ChatRefreshTime);
            Assert.False(App.ViewModel.IsDownloadIndicatorVisible);
        }

        [Fact]
        public void LoadingCountNeverGoesBelowZero()
        {
            // From zero the two deductions leave the count at 0. Adding 2 and deducting 1 then
            // leaves 1, so the indicator shows. Had the count gone to -2, the result would be -1
            // and the indicator hidden.
            App.ViewModel.DeductLoadingCount();
            App.ViewModel.DeductLoadingCount();
            App.ViewModel.AddLoadingCount();
            App.ViewModel.AddLoadingCount();
            App.ViewModel.DeductLoadingCount();
            Assert.True(App.ViewModel.IsDownloadIndicatorVisible);
        }
    }
}
