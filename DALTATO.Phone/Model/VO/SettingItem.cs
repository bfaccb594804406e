/*
 * Maps one named setting to a row of a LINQ to SQL table, keyed by Name, with its value kept as a
 * string.
 */
using System.Data.Linq.Mapping;
using DALTATO.WebClient.Data;

namespace DALTATO.Phone.Model.VO
{
    [Table]
    public class SettingItem : BaseData
    {
        /// <summary>
        /// SettingsDAO stores these by ToString(), so the member name is the row key, and renaming
        /// a member orphans its stored value.
        /// </summary>
        public enum SETTING
        {
            USERNAME,
            PASSWORD,
            CHAT_REFRESH,
            SHOW_TRAY
        }

        private string _Name;
        [Column(IsPrimaryKey = true, IsDbGenerated = false, CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public string Name
        {
            get { return _Name; }
            set
            {
                NotifyPropertyChanging("Name");
                _Name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private string _Value;
        [Column]
        public string Value
        {
            get { return _Value; }
            set
            {
                NotifyPropertyChanging("Value");
                _Value = value;
                NotifyPropertyChanged("Value");
            }
        }
    }
}
