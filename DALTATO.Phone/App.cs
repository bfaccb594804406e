/*
 * The app's start: opens the settings store, creating it on the first run, and holds the one
 * MainViewModel that the pages share.
 */
using System.Windows;
using DALTATO.Phone.Model;

namespace DALTATO.Phone
{
    public class App : Application
    {
        public static MainViewModel ViewModel { get; private set; }

        public static MainDataContext DB { get; private set; }

        public App()
        {
            DB = new MainDataContext(MainDataContext.DBConnectionString);
            if (!DB.DatabaseExists())
                DB.CreateDatabase();

            ViewModel = new MainViewModel();
        }
    }
}
