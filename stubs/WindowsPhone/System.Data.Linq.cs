/*
 * Stand-in for the Windows Phone 7 SDK's LINQ to SQL: a database is a set of tables whose rows live
 * in memory for the run, one per connection string; changes wait for SubmitChanges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace System.Data.Linq
{
    public class DataContext
    {
        private static readonly Dictionary<string, Dictionary<Type, IList>> databases = new Dictionary<string, Dictionary<Type, IList>>();
        private readonly string connection;
        private readonly List<Action> changes = new List<Action>();

        public DataContext(string fileOrConnection)
        {
            connection = fileOrConnection;
            // Each Table<T> field of the subclass gets its table.
            foreach (FieldInfo field in GetType().GetFields())
            {
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(Table<>))
                    field.SetValue(this, Activator.CreateInstance(field.FieldType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, null));
            }
        }

        public bool DatabaseExists()
        {
            lock (databases)
                return databases.ContainsKey(connection);
        }

        public void CreateDatabase()
        {
            lock (databases)
            {
                if (databases.ContainsKey(connection))
                    throw new InvalidOperationException("Database already exists: " + connection);
                databases[connection] = new Dictionary<Type, IList>();
            }
        }

        public void SubmitChanges()
        {
            foreach (Action change in changes)
                change();
            changes.Clear();
        }

        internal List<T> Rows<T>()
        {
            lock (databases)
            {
                Dictionary<Type, IList> tables;
                if (!databases.TryGetValue(connection, out tables))
                    throw new InvalidOperationException("Database does not exist: " + connection);
                if (!tables.ContainsKey(typeof(T)))
                    tables[typeof(T)] = new List<T>();
                return (List<T>)tables[typeof(T)];
            }
        }

        internal void OnSubmit(Action change)
        {
            changes.Add(change);
        }
    }

    public class Table<TEntity> : IQueryable<TEntity> where TEntity : class
    {
        private readonly DataContext context;

        internal Table(DataContext context)
        {
            this.context = context;
        }

        public void InsertOnSubmit(TEntity entity)
        {
            // The Column attribute is never read, so unlike LINQ to SQL, SubmitChanges fills in no
            // IsDbGenerated key, and such a key keeps its default value.
            context.OnSubmit(() => context.Rows<TEntity>().Add(entity));
        }

        public void DeleteOnSubmit(TEntity entity)
        {
            // An entity that is not in the table is silently skipped at SubmitChanges, whereas
            // LINQ to SQL throws for an entity the context does not track.
            context.OnSubmit(() => context.Rows<TEntity>().Remove(entity));
        }

        private IQueryable<TEntity> Query
        {
            get { return context.Rows<TEntity>().AsQueryable(); }
        }

        public Type ElementType { get { return typeof(TEntity); } }
        public Expression Expression { get { return Query.Expression; } }
        public IQueryProvider Provider { get { return Query.Provider; } }
        public IEnumerator<TEntity> GetEnumerator() { return Query.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace System.Data.Linq.Mapping
{
    public enum AutoSync
    {
        OnInsert
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsDbGenerated { get; set; }
        public bool CanBeNull { get; set; }
        public AutoSync AutoSync { get; set; }
    }
}
