// Stand-in for the host's drawing database: objects by handle, ids, transactions that undo
// their work unless committed, and drawings kept as JSON text in *.dwg files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite, ForNotify }

    public enum FileOpenMode { OpenForReadAndReadShare, OpenForReadAndWriteNoShare, OpenForReadAndAllShare, OpenTryForReadShare }

    public enum DwgVersion { Current, Newest }

    public struct Handle
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public override string ToString()
        {
            return Value.ToString("X");
        }
    }

    /// <summary>
    /// An object's identity in this session: a number that finds the object, whichever
    /// database holds it.
    /// </summary>
    public struct ObjectId
    {
        private static long lastId;
        private static readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        private readonly long value;

        public ObjectId(long value)
        {
            this.value = value;
        }

        public static ObjectId Null => new ObjectId();
        public bool IsNull => value == 0;
        public bool IsErased => Find()?.IsErased ?? false;
        public Handle Handle => Find()?.Handle ?? new Handle();
        public Database Database => Find()?.Database;
        public RXClass ObjectClass => Find()?.ObjectClass;
        public long OldIdPtr => value;

        public DBObject GetObject(OpenMode mode)
        {
            return GetObject(mode, false);
        }

        /// <summary>
        /// Opens the object through the database's top transaction when one is active.
        /// </summary>
        public DBObject GetObject(OpenMode mode, bool openErased)
        {
            DBObject obj = Find() ?? throw new Exception(ErrorStatus.NullObjectId);
            Transaction top = obj.Database?.TransactionManager.TopTransaction;
            if (top != null) return top.GetObject(this, mode, openErased);
            // Outside a transaction the object is returned directly in this stub, whereas the
            // host's ObjectId.GetObject needs an active top transaction and throws without one.
            if (obj.IsErased && !openErased) throw new Exception(ErrorStatus.WasErased);
            return obj;
        }

        internal DBObject Find()
        {
            objects.TryGetValue(value, out DBObject obj);
            return obj;
        }

        internal static ObjectId Register(DBObject obj)
        {
            ObjectId id = new ObjectId(++lastId);
            objects[id.value] = obj;
            obj.id = id;
            return id;
        }

        internal static void Release(DBObject obj)
        {
            if (!obj.id.IsNull && obj.id.Find() == obj) objects.Remove(obj.id.value);
        }

        internal static void Swap(DBObject a, DBObject b)
        {
            ObjectId idA = a.id;
            a.id = b.id;
            b.id = idA;
            objects[a.id.value] = a;
            objects[b.id.value] = b;
        }

        public static bool operator ==(ObjectId a, ObjectId b)
        {
            return a.value == b.value;
        }

        public static bool operator !=(ObjectId a, ObjectId b)
        {
            return a.value != b.value;
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectId id && id.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return "(" + value + ")";
        }
    }

    public class ObjectIdCollection : CollectionBase, IEnumerable<ObjectId>
    {
        public ObjectIdCollection()
        {
        }

        public ObjectIdCollection(ObjectId[] ids)
        {
            foreach (ObjectId id in ids) Add(id);
        }

        public ObjectId this[int index]
        {
            get { return (ObjectId)List[index]; }
            set { List[index] = value; }
        }

        public int Add(ObjectId id)
        {
            return List.Add(id);
        }

        public bool Contains(ObjectId id)
        {
            return List.Contains(id);
        }

        public void Remove(ObjectId id)
        {
            List.Remove(id);
        }

        public new IEnumerator<ObjectId> GetEnumerator()
        {
            return InnerList.Cast<ObjectId>().GetEnumerator();
        }
    }

    public class DBObjectCollection : IEnumerable<DBObject>
    {
        private readonly List<DBObject> objects = new List<DBObject>();

        public int Count => objects.Count;
        public DBObject this[int index] => objects[index];

        public int Add(DBObject obj)
        {
            objects.Add(obj);
            return objects.Count - 1;
        }

        public IEnumerator<DBObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Base of every object a database holds. The members marked for JSON are its state,
    /// which a drawing file stores and a transaction restores.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class DBObject : IDisposable
    {
        internal Database database;
        internal ObjectId id;
        internal long handle;
        internal bool erased;
        internal ObjectId ownerId;
        internal bool writeEnabled;

        public ObjectId ObjectId => id;
        public ObjectId Id => id;
        public Handle Handle => new Handle(handle);
        public Database Database => database;
        public ObjectId OwnerId => ownerId;
        public bool IsErased => erased;
        public bool IsWriteEnabled => writeEnabled;

        /// <summary>
        /// The host's class name, such as AcDbLine or AeccDbAlignment.
        /// </summary>
        internal virtual string ClassName => (GetType().Namespace.StartsWith("Autodesk.Civil") ? "AeccDb" : "AcDb") + GetType().Name;
        internal virtual string DxfName => GetType().Name.ToUpperInvariant();
        public RXClass ObjectClass => new RXClass(ClassName, DxfName);

        public void Erase()
        {
            Erase(true);
        }

        /// <summary>
        /// This stub does not check that the object is open for write, whereas the host throws when
        /// Erase is called on an object opened only for read.
        /// </summary>
        public void Erase(bool erasing)
        {
            database?.TransactionManager.TopTransaction?.Touch(this);
            erased = erasing;
        }

        /// <summary>
        /// Inside a transaction the object stays open for write until the transaction ends; an
        /// object already open for write can't be upgraded again, as in the host.
        /// </summary>
        public void UpgradeOpen()
        {
            if (writeEnabled) throw new Exception(ErrorStatus.WasOpenedForWrite);
            // Outside a transaction nothing is changed in this stub, so IsWriteEnabled stays
            // false, whereas the host's UpgradeOpen makes a read-open object writable either way.
            database?.TransactionManager.TopTransaction?.OpenForWrite(this);
        }

        /// <summary>
        /// The empty body leaves IsWriteEnabled true, whereas the host's DowngradeOpen turns a
        /// write-open object back to read.
        /// </summary>
        public void DowngradeOpen()
        {
        }

        /// <summary>
        /// The database owns its objects, so they stay usable after the caller disposes them.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// This object takes the other one's id and handle, and the other one takes this one's.
        /// </summary>
        public void SwapIdWith(ObjectId otherId, bool swapXdata, bool swapExtDict)
        {
            DBObject other = otherId.Find();
            if (other == null || other.database != database || database == null) throw new Exception(ErrorStatus.InvalidInput);
            database.SwapHandles(this, other);
            ObjectId.Swap(this, other);
        }
    }

    public static class HostApplicationServices
    {
        private static Database workingDatabase;

        /// <summary>
        /// The active document's database unless another one was set.
        /// </summary>
        public static Database WorkingDatabase
        {
            get { return workingDatabase ?? ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Database; }
            set { workingDatabase = value; }
        }
    }

    public class Database : IDisposable
    {
        internal readonly List<DBObject> objects = new List<DBObject>();
        private readonly Dictionary<long, DBObject> byHandle = new Dictionary<long, DBObject>();
        private long lastHandle;
        private bool resolveXrefs;

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            if (buildDefaultDrawing) AddDefaults();
        }

        public TransactionManager TransactionManager { get; }
        public string Filename { get; private set; }
        public ObjectId BlockTableId => Live<BlockTable>().First().ObjectId;
        public ObjectId LayerTableId => Live<LayerTable>().First().ObjectId;
        public ObjectId CurrentSpaceId => ((BlockTable)BlockTableId.Find())[BlockTableRecord.ModelSpace];
        public ObjectId Tablestyle { get; set; }

        /// <summary>
        /// The current annotation scale.
        /// </summary>
        public ObjectId Cannoscale { get; set; }

        public ObjectContextManager ObjectContextManager => new ObjectContextManager(this);

        internal IEnumerable<T> Live<T>() where T : DBObject
        {
            return objects.OfType<T>().Where(o => !o.erased).ToList();
        }

        internal ObjectIdCollection LiveIds<T>() where T : DBObject
        {
            return new ObjectIdCollection(Live<T>().Select(o => o.ObjectId).ToArray());
        }

        /// <summary>
        /// Adds an object with a new handle; inside a transaction it goes again if that
        /// transaction is not committed.
        /// </summary>
        internal ObjectId Add(DBObject obj)
        {
            Insert(obj, 0);
            if (obj is Entity && obj.ownerId.IsNull) obj.ownerId = CurrentSpaceId;
            TransactionManager.TopTransaction?.Created(obj);
            return obj.ObjectId;
        }

        private void Insert(DBObject obj, long handle)
        {
            if (obj.database != null) throw new Exception(ErrorStatus.InvalidInput);
            obj.database = this;
            obj.handle = handle == 0 ? ++lastHandle : handle;
            lastHandle = Math.Max(lastHandle, obj.handle);
            byHandle[obj.handle] = obj;
            objects.Add(obj);
            ObjectId.Register(obj);
        }

        internal void Remove(DBObject obj)
        {
            objects.Remove(obj);
            byHandle.Remove(obj.handle);
            ObjectId.Release(obj);
            obj.database = null;
        }

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            // createIfNotFound and identifier are ignored, so an unknown handle gives
            // ObjectId.Null, whereas the host can create an id for it when createIfNotFound is
            // true.
            return IdOfHandle(objHandle.Value);
        }

        internal ObjectId IdOfHandle(long handle)
        {
            return byHandle.TryGetValue(handle, out DBObject obj) ? obj.ObjectId : ObjectId.Null;
        }

        internal void SwapHandles(DBObject a, DBObject b)
        {
            long handleA = a.handle;
            a.handle = b.handle;
            b.handle = handleA;
            byHandle[a.handle] = a;
            byHandle[b.handle] = b;
        }

        private void AddDefaults()
        {
            if (!objects.OfType<BlockTable>().Any()) Insert(new BlockTable(), 0);
            if (!objects.OfType<BlockTableRecord>().Any(b => b.Name == BlockTableRecord.ModelSpace)) Insert(new BlockTableRecord { Name = BlockTableRecord.ModelSpace }, 0);
            if (!objects.OfType<LayerTable>().Any()) Insert(new LayerTable(), 0);
            if (!objects.OfType<LayerTableRecord>().Any(l => l.Name == "0")) Insert(new LayerTableRecord { Name = "0" }, 0);
            ObjectId modelSpace = CurrentSpaceId;
            foreach (Entity entity in objects.OfType<Entity>()) entity.ownerId = modelSpace;
        }

        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            // fileSharing is dropped and all-share mode is used whatever was passed.
            ReadDwgFile(fileName, FileOpenMode.OpenForReadAndAllShare, allowCPConversion, password);
        }

        /// <summary>
        /// Reads a drawing in place of what the database held: a JSON object whose "Objects"
        /// entries each give an object's "Type", its "Handle" in hexadecimal and its state. The
        /// tables, model space and layer "0" are added when the file leaves them out.
        /// </summary>
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            if (!File.Exists(fileName)) throw new Exception(ErrorStatus.FileNotFound);
            JObject root = JObject.Parse(File.ReadAllText(fileName));
            foreach (DBObject obj in objects.ToList()) Remove(obj);
            lastHandle = 0;
            Filename = fileName;
            var entries = new List<KeyValuePair<DBObject, JObject>>();
            foreach (JObject entry in root["Objects"] ?? new JArray())
            {
                DBObject obj = (DBObject)Activator.CreateInstance(Json.TypeOf((string)entry["Type"]), true);
                Insert(obj, entry["Handle"] == null ? 0 : Convert.ToInt64((string)entry["Handle"], 16));
                entries.Add(new KeyValuePair<DBObject, JObject>(obj, entry));
            }
            using (Json.Reading(this))
            {
                foreach (var entry in entries) Json.Populate(entry.Key, entry.Value);
                Cannoscale = root["Cannoscale"]?.ToObject<ObjectId>(Json.Serializer) ?? ObjectId.Null;
            }
            AddDefaults();
        }

        /// <summary>
        /// The stand-in reads a drawing file whole, so there is no input left to close.
        /// </summary>
        public void CloseInput(bool closeFile)
        {
        }

        public void SaveAs(string fileName, DwgVersion version)
        {
            var root = new JObject();
            using (Json.Reading(this))
            {
                root["Cannoscale"] = JToken.FromObject(Cannoscale, Json.Serializer);
                root["Objects"] = new JArray(objects.Where(o => !o.erased).Select(o =>
                {
                    JObject entry = Json.State(o);
                    entry.AddFirst(new JProperty("Handle", o.Handle.ToString()));
                    entry.AddFirst(new JProperty("Type", o.GetType().Name));
                    return entry;
                }));
            }
            File.WriteAllText(fileName, root.ToString(Formatting.Indented));
            Filename = fileName;
        }

        /// <summary>
        /// Leaves in the collection only the ids that nothing in the drawing refers to: the
        /// header's current scale and every id that another object's state holds are kept.
        /// </summary>
        public void Purge(ObjectIdCollection ids)
        {
            var referenced = new HashSet<ObjectId> { Cannoscale };
            foreach (DBObject obj in Live<DBObject>()) referenced.UnionWith(Json.References(obj));
            foreach (ObjectId id in ids.Cast<ObjectId>().Where(referenced.Contains).ToList()) ids.Remove(id);
        }

        public void ResolveXrefs(bool useThreadEngine, bool doNewOnly)
        {
            // Only a flag is set here, which GetHostDwgXrefGraph reads later, whereas the host
            // loads the xref drawings at this call.
            resolveXrefs = true;
        }

        /// <summary>
        /// Node 0 is this drawing; each xref follows, with the xrefs of its own drawing after it
        /// as nested nodes when xrefs are resolved and its file is found.
        /// </summary>
        public XrefGraph GetHostDwgXrefGraph(bool includeGhosts)
        {
            var graph = new XrefGraph();
            graph.Nodes.Add(new XrefGraphNode(Path.GetFileNameWithoutExtension(Filename ?? ""), ObjectId.Null, this, false));
            AddXrefNodes(graph, this, false);
            return graph;
        }

        private void AddXrefNodes(XrefGraph graph, Database host, bool nested)
        {
            foreach (BlockTableRecord xref in host.Live<BlockTableRecord>().Where(b => b.IsFromExternalReference))
            {
                graph.Nodes.Add(new XrefGraphNode(xref.Name, xref.ObjectId, null, nested));
                string path = Path.Combine(Path.GetDirectoryName(host.Filename ?? "") ?? "", xref.PathName ?? "");
                if (!resolveXrefs || !File.Exists(path)) continue;
                var xrefDb = new Database(false, true);
                xrefDb.ReadDwgFile(path, FileOpenMode.OpenForReadAndAllShare, false, null);
                graph.Databases.Add(xrefDb);
                AddXrefNodes(graph, xrefDb, true);
            }
        }

        public void Dispose()
        {
            foreach (DBObject obj in objects) ObjectId.Release(obj);
        }
    }

    public class XrefGraph
    {
        internal readonly List<XrefGraphNode> Nodes = new List<XrefGraphNode>();
        internal readonly List<Database> Databases = new List<Database>();

        public int NumNodes => Nodes.Count;

        public XrefGraphNode GetXrefNode(int index)
        {
            return Nodes[index];
        }
    }

    public class XrefGraphNode
    {
        internal XrefGraphNode(string name, ObjectId blockTableRecordId, Database database, bool isNested)
        {
            Name = name;
            BlockTableRecordId = blockTableRecordId;
            Database = database;
            IsNested = isNested;
        }

        public string Name { get; }
        public ObjectId BlockTableRecordId { get; }
        public Database Database { get; }
        public bool IsNested { get; }
    }

    public class TransactionManager
    {
        private readonly List<Transaction> transactions = new List<Transaction>();

        internal TransactionManager(Database database)
        {
            Database = database;
        }

        internal Database Database { get; }
        public Transaction TopTransaction => transactions.LastOrDefault();

        public Transaction StartTransaction()
        {
            var transaction = new Transaction(this);
            transactions.Add(transaction);
            return transaction;
        }

        internal void End(Transaction transaction)
        {
            transactions.Remove(transaction);
        }

        /// <summary>
        /// The stand-in has no display to flush.
        /// </summary>
        public void QueueForGraphicsFlush()
        {
        }

        public void EnableGraphicsFlush(bool doEnable)
        {
        }
    }

    /// <summary>
    /// Keeps each object's state as it was when the transaction first met it; disposing
    /// without a commit puts those states back and removes the objects it added. A nested
    /// transaction's commit hands what it kept to the one around it.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly Dictionary<DBObject, KeyValuePair<JObject, bool>> before = new Dictionary<DBObject, KeyValuePair<JObject, bool>>();
        private readonly List<DBObject> created = new List<DBObject>();
        private readonly List<DBObject> written = new List<DBObject>();
        private bool ended;

        internal Transaction(TransactionManager manager)
        {
            TransactionManager = manager;
        }

        public TransactionManager TransactionManager { get; }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return GetObject(id, mode, false);
        }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            DBObject obj = id.Find() ?? throw new Exception(ErrorStatus.NullObjectId);
            if (obj.IsErased && !openErased) throw new Exception(ErrorStatus.WasErased);
            Touch(obj);
            if (mode == OpenMode.ForWrite) OpenForWrite(obj);
            return obj;
        }

        /// <summary>
        /// The object stays write-enabled until the transaction that first opened it for write
        /// ends, or until the outermost one ends when that one is committed into another.
        /// </summary>
        internal void OpenForWrite(DBObject obj)
        {
            if (obj.writeEnabled) return;
            obj.writeEnabled = true;
            written.Add(obj);
        }

        internal void Touch(DBObject obj)
        {
            if (obj.database != TransactionManager.Database || created.Contains(obj) || before.ContainsKey(obj)) return;
            using (Json.Reading(obj.database)) before[obj] = new KeyValuePair<JObject, bool>(Json.State(obj), obj.erased);
        }

        internal void Created(DBObject obj)
        {
            created.Add(obj);
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            // The add argument is ignored, and nothing is registered with the transaction here;
            // Database.Add already did that. The host's call is what hands a new object to the
            // transaction.
            if (obj.database == null) throw new Exception(ErrorStatus.NotInDatabase);
        }

        public void Commit()
        {
            ended = true;
            TransactionManager.End(this);
            Transaction outer = TransactionManager.TopTransaction;
            if (outer == null)
            {
                foreach (DBObject obj in written) obj.writeEnabled = false;
                return;
            }
            outer.written.AddRange(written);
            foreach (var state in before) if (!outer.created.Contains(state.Key) && !outer.before.ContainsKey(state.Key)) outer.before[state.Key] = state.Value;
            outer.created.AddRange(created);
        }

        public void Abort()
        {
            ended = true;
            TransactionManager.End(this);
            foreach (DBObject obj in written) obj.writeEnabled = false;
            using (Json.Reading(TransactionManager.Database))
            {
                foreach (var state in before)
                {
                    Json.Populate(state.Key, state.Value.Key);
                    state.Key.erased = state.Value.Value;
                }
            }
            foreach (DBObject obj in Enumerable.Reverse(created)) obj.database?.Remove(obj);
        }

        public void Dispose()
        {
            if (!ended) Abort();
        }
    }
}
