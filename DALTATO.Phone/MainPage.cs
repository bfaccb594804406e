/*
 * Drives the main panorama page: each load rebuilds one application bar per panorama item, copies
 * stored settings into the shared view model, loads or refreshes data, then signs in with the
 * stored username and password. A one-second timer counts the current track's remaining duration
 * down to zero. The send button exists only on the third item's bar and follows the view model's
 * IsEnableChatSend flag, which the login result sets.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using DALTATO.Phone.Model;
using DALTATO.Phone.Model.DAO;
using DALTATO.Phone.Util;
using DALTATO.Phone.Model.VO;
using DALTATO.WebClient.Data;
using DALTATO.WebClient;

namespace DALTATO.Phone
{
    public partial class MainPage : PhoneApplicationPage
    {
        public const string APP_BUTTON_URI_STOP = "/Resources/appbar.transport.stop.rest.png";
        public const string APP_BUTTON_URI_PLAY = "/Resources/appbar.transport.play.rest.png";
        public const string APP_BUTTON_URI_SEND = "/Resources/appbar.send.text.rest.png";

        /// <summary>
        /// Started in the constructor and never stopped by this page, so it ticks once a second for
        /// the page's lifetime.
        /// </summary>
        private DispatcherTimer nowPlayingDurationTimer = new DispatcherTimer();

        private List<ApplicationBar> appBarList = new List<ApplicationBar>();
        /// <summary>
        /// Created only for the bar at index 2; UpdateAppBar reads it, so InitAppBar must run
        /// first.
        /// </summary>
        private ApplicationBarIconButton btnSend;

        // Constructor
        public MainPage()
        {
            InitializeComponent();
            this.DataContext = App.ViewModel;
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);

            nowPlayingDurationTimer.Tick += new EventHandler(nowPlayingDurationTimer_Tick);
            nowPlayingDurationTimer.Interval = new TimeSpan(0, 0, 1);
            nowPlayingDurationTimer.Start();
        }

        /// <summary>
        /// Loaded can run more than once, for example when navigating back from the settings page,
        /// so settings are reread and bars rebuilt each time; login runs last so its callback
        /// updates bars that already exist.
        /// </summary>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            App.ViewModel.Message = null;
            InitAppBar();

            LoadSettings();

            if (!App.ViewModel.IsDataLoaded)
                App.ViewModel.LoadData();
            else
                App.ViewModel.LoadChatList();

            UpdateAppBar();

            LoginUser();
        }

        private void InitAppBar()
        {
            // Cleared so a repeated Loaded event does not append a second set of bars.
            appBarList.Clear();

            for (int i = 0; i < MainPanorama.Items.Count; i++)
            {
                ApplicationBar appBar = new ApplicationBar();
                appBar.Mode = ApplicationBarMode.Minimized;

                ApplicationBarMenuItem settingMenu = new ApplicationBarMenuItem();
                settingMenu.Text = "Settings";
                settingMenu.Click += delegate
                {
                    NavigationService.Navigate(new Uri("/View/SettingPage.xaml", UriKind.RelativeOrAbsolute));
                };
                appBar.MenuItems.Add(settingMenu);

                // Only the third panorama item's bar gets the send button, which starts disabled,
                // and that bar is shown in default rather than minimized mode.
                if (i == 2)
                {
                    btnSend = new ApplicationBarIconButton(new Uri(APP_BUTTON_URI_SEND, UriKind.Relative));
                    btnSend.Text = "send";
                    btnSend.Click += new EventHandler(btnSend_Click);
                    btnSend.IsEnabled = false;
                    appBar.Buttons.Add(btnSend);

                    appBar.Mode = ApplicationBarMode.Default;
                }

                appBarList.Add(appBar);
            }
        }

        private void UpdateAppBar()
        {
            btnSend.IsEnabled = App.ViewModel.IsEnableChatSend;

            // Shows the bar prepared for the selected item; for example, SelectedIndex 2 shows the
            // bar that holds btnSend.
            ApplicationBar = appBarList[MainPanorama.SelectedIndex];
        }

        private void LoginUser()
        {
            // Sending stays disabled until a login attempt succeeds.
            App.ViewModel.IsEnableChatSend = false;
            UpdateAppBar();

            UserAccount user = new UserAccount();

            SettingsDAO settings = new SettingsDAO(App.DB);
            user.Username = settings.LoadValue(SettingItem.SETTING.USERNAME);
            user.Password = settings.LoadValue(SettingItem.SETTING.PASSWORD);

            // Stored even with empty credentials, because btnSend_Click passes App.ViewModel.User
            // to the chat service.
            App.ViewModel.User = user;

            // With no stored username there is no login attempt, send stays disabled, and no
            // loading count is taken.
            if (user.Username == null || user.Username == "")
                return;

            // Paired with DeductLoadingCount in the callback, which runs on success and on failure
            // alike.
            App.ViewModel.AddLoadingCount();

            AccountService accountService = new AccountService();
            accountService.LoginAsyncCompleted += delegate(object s, AccountServiceLoginAsyncEventArgs e)
            {
                if (e.Success)
                {
                    App.ViewModel.Message = "Your are logged in";
                    App.ViewModel.IsEnableChatSend = true;
                }
                else
                {
                    App.ViewModel.Message = "Login failed";
                    App.ViewModel.IsEnableChatSend = false;
                }

                UpdateAppBar();

                App.ViewModel.DeductLoadingCount();
            };
            accountService.LoginAsync(user);
        }

        private void LoadSettings()
        {
            SettingsDAO settings = new SettingsDAO(App.DB);

            string chatRefresh = settings.LoadValue(SettingItem.SETTING.CHAT_REFRESH);
            // Stays -1 when the setting is missing or not a number: "30" gives 30, while "abc"
            // makes int.Parse throw, is logged, and leaves -1.
            int refreshTime = -1;
            try
            {
                if (chatRefresh != null)
                    refreshTime = int.Parse(chatRefresh);
            }
            catch (Exception ex)
            {
                UIHelper.Debug(ex);
            }
            App.ViewModel.ChatRefreshTime = refreshTime;

            string strShowTray = settings.LoadValue(SettingItem.SETTING.SHOW_TRAY);
            // Only the exact string "true" enables the tray; null, "True" or anything else
            // disables it.
            if (strShowTray == "true")
                App.ViewModel.ShowTray = true;
            else
                App.ViewModel.ShowTray = false;
        }
        
        private void btnThankyou_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Phone.Tasks.WebBrowserTask browserTask = new Microsoft.Phone.Tasks.WebBrowserTask();
            browserTask.Uri = new Uri("http://www.musicstation.example", UriKind.Absolute);
            browserTask.Show();
        }

        private void nowPlayingDurationTimer_Tick(object sender, EventArgs e)
        {
            // Ticks are skipped at zero or when no track is known, so the countdown never goes
            // negative; for example, 3 reaches 0 after three ticks and stays there.
            if (App.ViewModel.NowPlaying == null || App.ViewModel.NowPlaying.Track == null || App.ViewModel.NowPlaying.Track.Duration <= 0)
                return;

            App.ViewModel.NowPlaying.Track.Duration--;
        }
        
        private void Panorama_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateAppBar();
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // Input is locked while the request is pending, so the same text cannot be sent twice.
            btnSend.IsEnabled = false;
            txtChatMessage.IsEnabled = false;

            ChatService chatService = new ChatService();
            chatService.SendAsyncCompleted += delegate(object s, ChatServiceSendAsyncEventArgs sendEventArgs)
            {
                // Re-enabled on both outcomes; on failure the text is kept so it can be resent.
                btnSend.IsEnabled = true;
                txtChatMessage.IsEnabled = true;

                if (!sendEventArgs.Success)
                {
                    App.ViewModel.Message = "Message send failed";
                    return;
                }

                txtChatMessage.Text = "";

                App.ViewModel.LoadChatList();
            };
            chatService.SendAsync(txtChatMessage.Text, App.ViewModel.User);
        }
    }

    /// <summary>
    /// Holds a single count that starts at 0, with no checks on the values set.
    /// </summary>
    public class DownloadingCounter
    {
        private int _Count = 0;
        public int Count
        {
            get { return _Count; }
            set { _Count = value; }
        }
    }
}
