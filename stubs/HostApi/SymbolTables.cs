// Stand-in for the host's symbol tables: blocks (model space and xrefs), layers, linetypes,
// and annotation scales.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;
using Newtonsoft.Json;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum LineWeight
    {
        ByLineWeightDefault = -3, ByBlock = -2, ByLayer = -1, LineWeight000 = 0, LineWeight005 = 5, LineWeight009 = 9,
        LineWeight013 = 13, LineWeight015 = 15, LineWeight018 = 18, LineWeight020 = 20, LineWeight025 = 25,
        LineWeight030 = 30, LineWeight035 = 35, LineWeight040 = 40, LineWeight050 = 50, LineWeight053 = 53,
        LineWeight060 = 60, LineWeight070 = 70, LineWeight080 = 80, LineWeight090 = 90, LineWeight100 = 100,
        LineWeight106 = 106, LineWeight120 = 120, LineWeight140 = 140, LineWeight158 = 158, LineWeight200 = 200, LineWeight211 = 211
    }

    public abstract class SymbolTableRecord : DBObject
    {
        [JsonProperty(Order = -3)] public string Name { get; set; }
    }

    /// <summary>
    /// A table lists the database's records of its kind; names match without regard to case.
    /// </summary>
    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        internal abstract IEnumerable<SymbolTableRecord> Records { get; }

        public bool Has(string name)
        {
            return Records.Any(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public ObjectId this[string name] => Records.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase))?.ObjectId
            ?? throw new Exception(ErrorStatus.KeyNotFound);

        public virtual ObjectId Add(SymbolTableRecord record)
        {
            if (Has(record.Name)) throw new Exception(ErrorStatus.DuplicateRecordName);
            return database.Add(record);
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return Records.Select(r => r.ObjectId).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class BlockTable : SymbolTable
    {
        internal override IEnumerable<SymbolTableRecord> Records => database.Live<BlockTableRecord>();
    }

    /// <summary>
    /// Model space, or an xref: a block that stands for another drawing.
    /// </summary>
    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";

        [JsonProperty] public bool IsFromExternalReference { get; set; }
        [JsonProperty] public bool IsFromOverlayReference { get; set; }
        [JsonProperty] public string PathName { get; set; }

        public ObjectId AppendEntity(Entity entity)
        {
            entity.ownerId = ObjectId;
            return database.Add(entity);
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return database.Live<Entity>().Where(e => e.OwnerId == ObjectId).Select(e => e.ObjectId).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class LayerTable : SymbolTable
    {
        internal override IEnumerable<SymbolTableRecord> Records => database.Live<LayerTableRecord>();

        /// <summary>
        /// A layer name may not be empty or hold any of &lt;&gt;/\":;?*|,='.
        /// </summary>
        public override ObjectId Add(SymbolTableRecord record)
        {
            if (string.IsNullOrEmpty(record.Name) || record.Name.IndexOfAny("<>/\\\":;?*|,='".ToCharArray()) >= 0) throw new Exception(ErrorStatus.InvalidInput);
            return base.Add(record);
        }
    }

    /// <summary>
    /// This stub keeps only colour, lineweight, linetype, plotting and description; the host's
    /// LayerTableRecord also holds states such as IsFrozen, IsOff and IsLocked.
    /// </summary>
    public class LayerTableRecord : SymbolTableRecord
    {
        [JsonProperty] public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        [JsonProperty] public LineWeight LineWeight { get; set; } = LineWeight.ByLineWeightDefault;
        [JsonProperty("Linetype")] public ObjectId LinetypeObjectId { get; set; }
        [JsonProperty] public bool IsPlottable { get; set; } = true;
        [JsonProperty] public string Description { get; set; } = "";
    }

    /// <summary>
    /// The body is empty in this stub, so a linetype is only a name; the host's LinetypeTableRecord
    /// also holds the dash pattern and its description.
    /// </summary>
    public class LinetypeTableRecord : SymbolTableRecord
    {
    }

    public abstract class ObjectContext : DBObject
    {
        [JsonProperty(Order = -3)] public string Name { get; set; }

        /// <summary>
        /// The number of this context's ObjectId.
        /// </summary>
        public long UniqueIdentifier => ObjectId.OldIdPtr;
    }

    /// <summary>
    /// This stub keeps only the two unit counts; the host's AnnotationScale also reports their
    /// ratio as Scale and whether the scale is temporary.
    /// </summary>
    public class AnnotationScale : ObjectContext
    {
        [JsonProperty] public double PaperUnits { get; set; } = 1;
        [JsonProperty] public double DrawingUnits { get; set; } = 1;
    }

    public class ObjectContextManager
    {
        private readonly Database database;

        internal ObjectContextManager(Database database)
        {
            this.database = database;
        }

        /// <summary>
        /// The annotation scales are the only context collection the stand-in keeps.
        /// </summary>
        public ObjectContextCollection GetContextCollection(string collectionName)
        {
            return collectionName == "ACDB_ANNOTATIONSCALES" ? new ObjectContextCollection(database) : null;
        }
    }

    public class ObjectContextCollection : IEnumerable<ObjectContext>
    {
        private readonly Database database;

        internal ObjectContextCollection(Database database)
        {
            this.database = database;
        }

        public void AddContext(ObjectContext context)
        {
            if (this.Any(c => c.Name == context.Name)) throw new Exception(ErrorStatus.DuplicateRecordName);
            database.Add(context);
        }

        public IEnumerator<ObjectContext> GetEnumerator()
        {
            return database.Live<AnnotationScale>().Cast<ObjectContext>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
