// Stand-in for Windows Media Center's object store (Microsoft.MediaCenter.Store): an in-memory store
// that gives an object its id when it is stored, and the UIds that name stored objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.MediaCenter.Store
{
    public class ObjectStore
    {
        private readonly Dictionary<long, StoredObject> _objects = new Dictionary<long, StoredObject>();
        private long _lastId;

        public ObjectStore()
        {
            UIds = new UIds(this);
        }

        public UIds UIds { get; private set; }

        public StoredObject this[long id]
        {
            get { return _objects[id]; }
        }

        public void Add(StoredObject obj)
        {
            if (obj.ObjectStore != null)
                return;
            obj.ObjectStore = this;
            obj.Id = ++_lastId;
            _objects[obj.Id] = obj;
        }

        public IEnumerable<StoredObject> Objects
        {
            get { return _objects.Values; }
        }
    }

    public class StoredObject
    {
        public long Id { get; internal set; }
        public ObjectStore ObjectStore { get; internal set; }
        public Guid StoredObjectGuid { get; } = Guid.NewGuid();

        public void Update()
        {
        }

        public void Update(Action change)
        {
            change();
            Update();
        }
    }

    public class UId : StoredObject
    {
        private StoredObject _target;

        public UId(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public StoredObject Target
        {
            get { return _target; }
            set
            {
                if (value != null)
                    ObjectStore.Add(value);
                _target = value;
            }
        }

        public void Lock()
        {
        }

        public void Unlock()
        {
        }
    }

    public class UIds
    {
        private readonly ObjectStore _store;
        private readonly Dictionary<string, UId> _byName = new Dictionary<string, UId>();

        internal UIds(ObjectStore store)
        {
            _store = store;
        }

        public UId FindOrCreate(string name)
        {
            UId uid = Find(name);
            if (uid == null)
            {
                uid = new UId(name);
                _store.Add(uid);
                _byName[name] = uid;
            }
            return uid;
        }

        internal UId Find(string name)
        {
            UId uid;
            _byName.TryGetValue(name, out uid);
            return uid;
        }
    }

    // A stored object's collection: what is added to it is stored with its owner.
    public class StoredObjectsList<T> : IEnumerable<T> where T : StoredObject
    {
        private readonly StoredObject _owner;
        private readonly List<T> _items = new List<T>();

        public StoredObjectsList(StoredObject owner)
        {
            _owner = owner;
        }

        public T First
        {
            get { return _items.FirstOrDefault(); }
        }

        public virtual void Add(T item)
        {
            if (_owner.ObjectStore != null)
                _owner.ObjectStore.Add(item);
            _items.Add(item);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public T WithUId(string name)
        {
            UId uid = _owner.ObjectStore == null ? null : _owner.ObjectStore.UIds.Find(name);
            return uid == null ? null : _items.FirstOrDefault(item => item == uid.Target);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // All objects of one type that a store holds.
    public class StoredObjects<T> : IEnumerable<T> where T : StoredObject
    {
        private readonly ObjectStore _store;

        public StoredObjects(ObjectStore store)
        {
            _store = store;
        }

        public T First
        {
            get { return this.FirstOrDefault(); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _store.Objects.OfType<T>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace Microsoft.MediaCenter.Store.MXF
{
    // Writes the store's objects as plain XML: one element per object, its simple properties as attributes.
    public static class MxfExporter
    {
        public static void Export(ObjectStore store, System.Xml.XmlWriter writer, bool includeAll)
        {
            writer.WriteStartElement("MXF");
            foreach (StoredObject obj in store.Objects)
            {
                writer.WriteStartElement(obj.GetType().Name);
                foreach (System.Reflection.PropertyInfo p in obj.GetType().GetProperties())
                {
                    Type t = p.PropertyType;
                    object value = p.GetIndexParameters().Length == 0 ? p.GetValue(obj) : null;
                    if (value is StoredObject)
                        writer.WriteAttributeString(p.Name, ((StoredObject)value).Id.ToString());
                    else if (value != null && (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(Guid)))
                        writer.WriteAttributeString(p.Name, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}

namespace Microsoft.MediaCenter.Pvr
{
    public static class Util
    {
        // The one store that Media Center keeps; a test may hand in a new one.
        public static Microsoft.MediaCenter.Store.ObjectStore DefaultObjectStore { get; set; } = new Microsoft.MediaCenter.Store.ObjectStore();
    }
}
