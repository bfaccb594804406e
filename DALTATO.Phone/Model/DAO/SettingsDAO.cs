/*
 * Reads, replaces and deletes setting rows by name through the shared data context. Exceptions are
 * passed to Error rather than thrown, and in that case reads return null.
 */
using System;
using System.Linq;

using DALTATO.Phone.Model.VO;
using DALTATO.Phone.Util;

namespace DALTATO.Phone.Model.DAO
{
    public class SettingsDAO : BaseDAO
    {
        public SettingsDAO(MainDataContext db) : base(db) { }

        public void Delete(string name)
        {
            try
            {
                // Name is the primary key, so at most one row matches; a missing name does
                // nothing.
                SettingItem Setting = _db.Settings.SingleOrDefault(s => s.Name == name);

                if (Setting != null)
                {
                    _db.Settings.DeleteOnSubmit(Setting);
                    _db.SubmitChanges();
                }
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        public void Save(SettingItem vo)
        {
            try
            {
                // Save changes a stored row's value in place, or else inserts one, in a single
                // SubmitChanges, so a failed submit can't leave the old row already removed.
                SettingItem Stored = _db.Settings.SingleOrDefault(s => s.Name == vo.Name);
                if (Stored != null)
                {
                    Stored.Value = vo.Value;
                    _db.SubmitChanges();
                    return;
                }

                var Setting = new SettingItem
                {
                    Name = vo.Name,
                    Value = vo.Value
                };
                // A fresh entity built from vo's fields is inserted; vo itself is not attached to
                // the context.
                _db.Settings.InsertOnSubmit(Setting);
                _db.SubmitChanges();
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        public SettingItem Load(string name)
        {
            try
            {
                return _db.Settings.SingleOrDefault(s => s.Name == name);
            }
            catch (Exception e)
            {
                Error(e);
            }

            return null;
        }

        public SettingItem Load(SettingItem.SETTING name)
        {
            return Load(name.ToString());
        }

        public string LoadValue(SettingItem.SETTING name)
        {
            SettingItem s = Load(name.ToString());
            return s == null ? null : s.Value;
        }
    }
}
