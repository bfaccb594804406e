/*
 * Base for data access objects: it holds the MainDataContext passed to the constructor and exposes
 * it through DB for subclasses such as SettingsDAO.
 */
using System;
using System.Diagnostics;
using DALTATO.Phone.Model.VO;
using DALTATO.Phone.Util;

namespace DALTATO.Phone.Model.DAO {
    public class BaseDAO {
        protected MainDataContext _db;
        public MainDataContext DB {
            get { return _db; }
            set { _db = value; }
        }
        public BaseDAO(MainDataContext db) {
            _db = db;
        }

        protected void Debug(String message) {
            UIHelper.Debug(message);
        }

        protected void Error(Exception ex) {
            UIHelper.Debug(ex);
        }
    }
}
