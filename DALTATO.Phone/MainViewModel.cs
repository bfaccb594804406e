/*
 * Holds the bindable state for the main screen: the current track, the request queue, the chat
 * messages and a busy flag. LoadData sets a placeholder track and then starts three asynchronous
 * loads. Each load raises a shared counter before its request and lowers it in its completion
 * handler, so the indicator stays visible until every outstanding request has returned. Two
 * DispatcherTimers are restarted from those completion handlers, so each refresh schedules the
 * next one: now playing from the track duration, and chat from ChatRefreshTime.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;
using DALTATO.Phone.Model.DAO;
using DALTATO.Phone.Model.VO;
using DALTATO.Phone.Util;
using DALTATO.WebClient;
using DALTATO.WebClient.Data;

namespace DALTATO.Phone
{
	public class MainViewModel : INotifyPropertyChanged
	{
        public const int DEFAULT_NOW_PLAYING_REFRESH_INTERVAL = 30;
        public const int DEFAULT_CHAT_REFRESH_INTERVAL = 15;
        public const String DEFAULT_ALBUM_ART = "/Resources/album_cover_default.png";

		#region Binding

		private StreamingRequest _NowPlaying;
		public 	StreamingRequest NowPlaying {
			get { return _NowPlaying; }
			set { _NowPlaying = value; NotifyPropertyChanged("NowPlaying"); }
		}

		private	bool _IsPlaying;
		public	bool IsPlaying {
			get { return _IsPlaying; }
			set { _IsPlaying = value; NotifyPropertyChanged("IsPlaying"); }
		}

		public ObservableCollection<StreamingRequest> RequestQueueList { get; private set; }

		public ObservableCollection<ChatMessage> ChatList { get; private set; }

        public bool IsDataLoaded { get; set; }

		private String _Message;
		public	String Message {
			get { return _Message; }
			set { _Message = value; NotifyPropertyChanged("Message"); }
		}

		private	bool _IsDownloadIndicatorVisible;
		public	bool IsDownloadIndicatorVisible {
			get { return _IsDownloadIndicatorVisible; }
			set { _IsDownloadIndicatorVisible = value;  NotifyPropertyChanged("IsDownloadIndicatorVisible");}
		}

		private UserAccount _User;
		public	UserAccount User {
			get { return _User; }
			set { _User = value; NotifyPropertyChanged("User"); }
		}

        private bool _IsEnableChatSend;
        public  bool IsEnableChatSend {
            get { return _IsEnableChatSend; }
            set { _IsEnableChatSend = value; NotifyPropertyChanged("IsEnableChatSend"); }
        }

        private int _ChatRefreshTime;
        public  int ChatRefreshTime {
            get { return _ChatRefreshTime; }
            set { _ChatRefreshTime = value; NotifyPropertyChanged("ChatRefreshTime"); }
        }

        private bool _ShowTray;
        public  bool ShowTray {
            get { return _ShowTray; }
            set { _ShowTray = value; NotifyPropertyChanged("ShowTray"); }
        }
		#endregion

		#region Construction & Load Data

		DispatcherTimer nowPlayingRefreshTimer = new DispatcherTimer();
		DispatcherTimer chatRefreshTimer = new DispatcherTimer();

		public MainViewModel()
		{
			nowPlayingRefreshTimer.Tick += new EventHandler(nowPlayingRefreshTimer_Tick);
			chatRefreshTimer.Tick += new EventHandler(chatRefreshTimer_Tick);

			RequestQueueList = new ObservableCollection<StreamingRequest>();
			ChatList = new ObservableCollection<ChatMessage>();
            // -1 means the interval has not been read from settings yet, and LoadChatList reads it
            // on its first call; 0 means chat refresh is off.
            ChatRefreshTime = -1;
		}

        public void LoadData() {
			// A placeholder with the default album art, so bindings to NowPlaying.Track.AlbumArt
			// have a value before the first response arrives.
			NowPlaying = new StreamingRequest() { Track = new Soundtrack() { AlbumArt = DEFAULT_ALBUM_ART } };
            IsDataLoaded = true;
			LoadNowPlaying();
            LoadQueue();
            LoadChatList();
		}

		public void LoadNowPlaying() {
			AddLoadingCount();
			NowPlayingInfo service = new NowPlayingInfo();
			service.GetAsyncCompleted += (s, e) => {
				DeductLoadingCount();
				NowPlaying = e.Request;
                // refreshes itself periodically
                int timerInterval = 0;
                // Example: a 200-second track schedules the next refresh at 190 seconds, ten
                // before it ends, and an 8-second track uses 8. A null request, a null track or a
                // zero duration falls back to 30 seconds.
                if(NowPlaying != null && NowPlaying.Track != null && NowPlaying.Track.Duration > 0) {
                    timerInterval = NowPlaying.Track.Duration > 10 ? NowPlaying.Track.Duration - 10 : NowPlaying.Track.Duration;
                } else {
                    timerInterval = DEFAULT_NOW_PLAYING_REFRESH_INTERVAL;
                }
                UIHelper.Debug("now playing timerInterval=" + timerInterval);
                // Stopping and starting again makes the new interval count from this response
                // rather than from an earlier start.
                nowPlayingRefreshTimer.Stop();
                nowPlayingRefreshTimer.Interval = TimeSpan.FromSeconds(timerInterval);
                nowPlayingRefreshTimer.Start();
			};
			service.GetAsync();
		}

		public void LoadQueue() {
			AddLoadingCount();
			RequestQueueInfo service = new RequestQueueInfo();
			service.GetAsyncCompleted += (s, e) => {
				DeductLoadingCount();
				// The queue is replaced wholesale on each refresh, not merged.
				RequestQueueList.Clear();
				foreach(StreamingRequest req in e.RequestList) {
					// Each request is expected to carry a Track; only missing art is replaced with
					// the default image.
					if(req.Track.AlbumArt == null) {
                        req.Track.AlbumArt = DEFAULT_ALBUM_ART;
					}
					RequestQueueList.Add(req);
				}
			};
			service.GetAsync();
		}

        public void LoadChatList() {
            // Stops any pending tick; the timer is started again only from the completion handler
            // below.
            chatRefreshTimer.Stop();
            // 0 disables chat refresh, so no request is made and the timer stays stopped.
            if(ChatRefreshTime == 0) {
                return;
            }
            // On the first call the interval comes from stored settings. If none is stored, 15 is
            // used and written back. If the stored value does not parse, the interval becomes 0
            // and chat refresh is off.
            if(ChatRefreshTime == -1) {
                SettingsDAO dao = new SettingsDAO(App.DB);
                String time = dao.LoadValue(SettingItem.SETTING.CHAT_REFRESH);
                try {
                    if(time != null) {
                        ChatRefreshTime = Int32.Parse(time);
                    } else {
                        ChatRefreshTime = DEFAULT_CHAT_REFRESH_INTERVAL;
                        dao.Save(new SettingItem() { Name=SettingItem.SETTING.CHAT_REFRESH.ToString(), Value=ChatRefreshTime.ToString() });
                    }
                } catch(Exception e) {
                    UIHelper.Debug(e);
                    ChatRefreshTime = 0;
                }
                // Checked again because the stored value may be 0, or the parse may have failed.
                if(ChatRefreshTime == 0) {
                    return;
                }
            }
            AddLoadingCount();
            UIHelper.Debug("downloading chat");
			ChatService service = new ChatService();
			service.GetAsyncCompleted += (s, e) => {
				DeductLoadingCount();
				ChatList.Clear();
				foreach(ChatMessage msg in e.ChatList) {
					ChatList.Add(msg);
				}
                // The interval is in seconds. With 15, the timer ticks 15 seconds after this
                // response and calls LoadChatList again, which keeps the refresh loop going.
                int timerInterval = ChatRefreshTime;
                UIHelper.Debug("now chat timerInterval=" + timerInterval);
                chatRefreshTimer.Interval = TimeSpan.FromSeconds(timerInterval);
                chatRefreshTimer.Start();
			};
			service.GetAsync();
        }

		#endregion

		#region Loading Indicator

		/// <summary>
		/// Counts the requests still in flight; it decides when the busy indicator can hide.
		/// </summary>
		private DownloadingCounter DownloadingCounter = new DownloadingCounter();

		public void AddLoadingCount() {
			lock (DownloadingCounter) {
				DownloadingCounter.Count++;
				IsDownloadIndicatorVisible = true;
			}
		}

		public void DeductLoadingCount() {
			lock (DownloadingCounter) {
				DownloadingCounter.Count--;
				// Example: LoadData raises the count to 3, and the indicator hides only when the
				// third response arrives. The clamp at zero keeps extra decrements from leaving a
				// negative count.
				if (DownloadingCounter.Count <= 0) {
					DownloadingCounter.Count = 0;
					IsDownloadIndicatorVisible = false;
				}
			}
		}

		#endregion

        /// <summary>
        /// Stops the timer so it cannot tick again before LoadNowPlaying restarts it with the next
        /// track's interval; the queue is reloaded on the same schedule.
        /// </summary>
        private void nowPlayingRefreshTimer_Tick(object sender, EventArgs e) {
            UIHelper.Debug("nowPlayingRefreshTimer_Tick");
            nowPlayingRefreshTimer.Stop();
            LoadNowPlaying();
            LoadQueue();
        }
		private void chatRefreshTimer_Tick(object sender, EventArgs e)
		{
			UIHelper.Debug("chatRefreshTimer_Tick");
			chatRefreshTimer.Stop();
			LoadChatList();
		}

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        // Used to notify Silverlight that a property has changed.
        private void NotifyPropertyChanged(String propertyName) {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler ch = PropertyChanged;
            if (ch != null) {
                ch(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
	}
}
