/*
 * Saves the same setting name twice and checks that the second value replaces the first in a
 * single row of App.DB.Settings, and that after Delete, LoadValue gives null.
 */
using DALTATO.Phone;
using DALTATO.Phone.Model.DAO;
using DALTATO.Phone.Model.VO;
using Xunit;

namespace DALTATO.Tests
{
    [Collection("phone")]
    public class SettingsStoreTests
    {
        [Fact]
        public void SavesReplacesReadsAndDeletesASetting()
        {
            new App();
            SettingsDAO dao = new SettingsDAO(App.DB);

            dao.Save(new SettingItem { Name = "USERNAME", Value = "alice" });
            dao.Save(new SettingItem { Name = "USERNAME", Value = "bob" });
            Assert.Equal("bob", dao.LoadValue(SettingItem.SETTING.USERNAME));
            Assert.Single(App.DB.Settings, s => s.Name == "USERNAME");

            dao.Delete("USERNAME");
            Assert.Null(dao.LoadValue(SettingItem.SETTING.USERNAME));
        }
    }
}
