/*
 * LINQ to SQL context over a local database file in isolated storage, exposing the stored settings
 * as the Settings table.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using DALTATO.Phone.Model.VO;

namespace DALTATO.Phone.Model
{
    public class MainDataContext : DataContext
    {
        public static string DBConnectionString = "Data Source=isostore:/Main.sdf";
        
        public MainDataContext(string connectionString) : base(connectionString)
        {
        }
        
        public Table<SettingItem> Settings;
    }
}
