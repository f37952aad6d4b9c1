/*
 * Stand-in for the CMS host's Dynamic Data Store (EPiServer.Data, EPiServer.Data.Dynamic), which no
 * registry serves here: one in-memory table a type, keyed by the StoreId of the object's Id. Saves
 * and loads copy the object graph (public read-write properties, collections as lists), so every
 * load gives fresh objects, as the real store does.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace EPiServer.Data
{
    public class Identity
    {
        public long StoreId { get; set; }
        public Guid ExternalId { get; set; }

        public static Identity NewIdentity()
        {
            return new Identity { ExternalId = Guid.NewGuid() };
        }
    }
}

namespace EPiServer.Data.Dynamic
{
    [AttributeUsage(AttributeTargets.Class)]
    public class EPiServerDataStoreAttribute : Attribute
    {
        public bool AutomaticallyCreateStore { get; set; }
        public bool AutomaticallyRemapStore { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class EPiServerDataIndexAttribute : Attribute
    {
    }

    public class DynamicDataStoreFactory
    {
        private readonly ConcurrentDictionary<Type, ConcurrentDictionary<long, object>> _tables = new ConcurrentDictionary<Type, ConcurrentDictionary<long, object>>();

        public static DynamicDataStoreFactory Instance { get; } = new DynamicDataStoreFactory();

        public DynamicDataStore GetOrCreateStore(Type type)
        {
            return new DynamicDataStore(_tables.GetOrAdd(type, t => new ConcurrentDictionary<long, object>()));
        }
    }

    public class DynamicDataStore : IDisposable
    {
        private static long _lastStoreId;
        private readonly ConcurrentDictionary<long, object> _table;

        internal DynamicDataStore(ConcurrentDictionary<long, object> table)
        {
            _table = table;
        }

        /// <summary>
        /// Gives an in-memory query over fresh copies of every row, so any filter runs only after
        /// all rows are loaded. EPiServer's store translates the query for its database instead.
        /// </summary>
        public IQueryable<T> Items<T>()
        {
            return LoadAll<T>().AsQueryable();
        }

        public IEnumerable<T> LoadAll<T>()
        {
            return _table.OrderBy(row => row.Key).Select(row => (T)Copy(row.Value)).ToList();
        }

        public Identity Save(object value)
        {
            var idProperty = value.GetType().GetProperty("Id");
            var id = (Identity)idProperty.GetValue(value) ?? Identity.NewIdentity();
            id.StoreId = id.StoreId == 0 ? Interlocked.Increment(ref _lastStoreId) : id.StoreId;
            idProperty.SetValue(value, id);
            _table[id.StoreId] = Copy(value);
            return id;
        }

        public void Delete(object value)
        {
            var id = (Identity)value.GetType().GetProperty("Id").GetValue(value);
            _table.TryRemove(id?.StoreId ?? 0, out _);
        }

        public void Dispose()
        {
        }

        private static object Copy(object value)
        {
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            var type = value.GetType();
            if (value is IEnumerable items)
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type.GetGenericArguments().Single()));
                foreach (var item in items)
                {
                    list.Add(Copy(item));
                }
                return list;
            }
            var copy = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                property.SetValue(copy, Copy(property.GetValue(value)));
            }
            return copy;
        }
    }
}
