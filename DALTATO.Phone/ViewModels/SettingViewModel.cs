/*
 * Backs the settings screen by copying four stored values into bindable properties and writing
 * them back. Load reads each value as a string through SettingsDAO over App.DB. Missing or
 * unparsable values become the defaults: 0 seconds and no tray. Save writes the current property
 * values back as strings, in the same formats that Load expects to read.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using DALTATO.Phone.Model.DAO;
using DALTATO.Phone.Model.VO;
using DALTATO.Phone.Util;

namespace DALTATO.Phone.ViewModels
{
    public class SettingViewModel : INotifyPropertyChanged
    {
        private string _LoginNickname;
        public string LoginNickname
        {
            get { return _LoginNickname; }
            // Each setter raises PropertyChanged on every assignment, even when the value is
            // unchanged, so a call to Load always refreshes the bound controls.
            set { _LoginNickname = value; NotifyPropertyChanged("LoginNickname"); }
        }

        private string _LoginPassword;
        public string LoginPassword
        {
            get { return _LoginPassword; }
            set { _LoginPassword = value; NotifyPropertyChanged("LoginPassword"); }
        }

        private int _ChatRefreshSeconds;
        public int ChatRefreshSeconds
        {
            get { return _ChatRefreshSeconds; }
            set { _ChatRefreshSeconds = value; NotifyPropertyChanged("ChatRefreshSeconds"); }
        }

        private bool _ShowTray;
        public bool ShowTray
        {
            get { return _ShowTray; }
            set { _ShowTray = value; NotifyPropertyChanged("ShowTray"); }
        }

        public void Load()
        {
            // A new DAO is built on each call over the shared App.DB, so no state is kept between
            // Load and Save.
            SettingsDAO setting = new SettingsDAO(App.DB);

            LoginNickname = setting.LoadValue(SettingItem.SETTING.USERNAME);
            LoginPassword = setting.LoadValue(SettingItem.SETTING.PASSWORD);

            String strChatRefreshSeconds = setting.LoadValue(SettingItem.SETTING.CHAT_REFRESH);
            try
            {
                if (strChatRefreshSeconds != null)
                {
                    // For example, "30" becomes 30, while "abc" or an overflowing "99999999999"
                    // throws, and the catch below sets 0.
                    ChatRefreshSeconds = int.Parse(strChatRefreshSeconds);
                }
                else
                {
                    ChatRefreshSeconds = 0;
                }
            }
            catch (Exception exp)
            {
                UIHelper.Debug(exp);
                ChatRefreshSeconds = 0;
            }

            String strShowTray = setting.LoadValue(SettingItem.SETTING.SHOW_TRAY);
            // Only the exact text "true" counts; "True", null or anything else gives false.
            if (strShowTray == "true")
            {
                ShowTray = true;
            }
            else
            {
                ShowTray = false;
            }
        }

        public void Save()
        {
            SettingsDAO setting = new SettingsDAO(App.DB);

            setting.Save(new SettingItem() { Name = SettingItem.SETTING.USERNAME.ToString(), Value = LoginNickname });
            setting.Save(new SettingItem() { Name = SettingItem.SETTING.PASSWORD.ToString(), Value = LoginPassword });
            setting.Save(new SettingItem() { Name = SettingItem.SETTING.CHAT_REFRESH.ToString(), Value = ChatRefreshSeconds.ToString() });
            // ToLower turns "True" into "true" so the exact comparison in Load matches.
            setting.Save(new SettingItem() { Name = SettingItem.SETTING.SHOW_TRAY.ToString(), Value = ShowTray.ToString().ToLower() });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed after the null check cannot cause
            // a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
