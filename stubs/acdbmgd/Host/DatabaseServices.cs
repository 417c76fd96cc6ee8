// Stand-in for the CAD host's drawing database (acdbmgd: Autodesk.AutoCAD.DatabaseServices), enough to
// read a drawing's block table, block references and their attributes. A drawing file here is the
// stand-in's text form of a DWG (XML):
//   <Drawing><Block name="TITLE"><Reference><Attribute tag="DATE_DRAW" value="2024-03-12"/></Reference></Block></Drawing>
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0 }

    public enum FileOpenMode { OpenForReadAndAllShare = 3 }

    public struct ObjectId
    {
        internal readonly Database Db;
        internal readonly int Index;

        internal ObjectId(Database db, int index) { Db = db; Index = index; }
    }

    public class DBObject : IDisposable
    {
        public ObjectId ObjectId { get; internal set; }

        /// <summary>
        /// The body is empty in this stub, whereas AutoCAD's Dispose closes the object or releases
        /// its native wrapper.
        /// </summary>
        public void Dispose() { }
    }

    public class ObjectIdCollection : IEnumerable
    {
        readonly List<ObjectId> _ids;

        internal ObjectIdCollection(List<ObjectId> ids) { _ids = ids; }

        public IEnumerator GetEnumerator() => _ids.GetEnumerator();
    }

    public class BlockTable : DBObject
    {
        internal readonly Dictionary<string, ObjectId> Records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public bool Has(string name) => Records.ContainsKey(name);

        public ObjectId this[string name] => Records[name];
    }

    public class BlockTableRecord : DBObject
    {
        internal string Name;
        internal readonly List<ObjectId> References = new List<ObjectId>();

        /// <summary>
        /// Both flags are ignored here, and every reference read from the file is returned; AutoCAD
        /// uses them to choose which references it returns.
        /// </summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity) => new ObjectIdCollection(References);
    }

    public class BlockReference : DBObject
    {
        public string Name { get; internal set; }

        public AttributeCollection AttributeCollection { get; } = new AttributeCollection();
    }

    public class AttributeCollection : IEnumerable
    {
        internal readonly List<ObjectId> Ids = new List<ObjectId>();

        public IEnumerator GetEnumerator() => Ids.GetEnumerator();
    }

    public class AttributeReference : DBObject
    {
        public string Tag { get; internal set; }

        public string TextString { get; internal set; }
    }

    public class Database : IDisposable
    {
        internal readonly List<DBObject> Objects = new List<DBObject>();

        /// <summary>
        /// Both flags are ignored here: the database starts with only an empty block table, whereas
        /// AutoCAD's, given buildDefaultDrawing true, holds the default drawing's tables and
        /// records.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            BlockTableId = Add(new BlockTable());
        }

        public ObjectId BlockTableId { get; }

        public TransactionManager TransactionManager => new TransactionManager(this);

        internal ObjectId Add(DBObject obj)
        {
            Objects.Add(obj);
            obj.ObjectId = new ObjectId(this, Objects.Count - 1);
            return obj.ObjectId;
        }

        /// <summary>Reads the drawing file into this database (the file must exist).</summary>
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            XElement drawing = XDocument.Load(fileName).Root;
            BlockTable table = (BlockTable)Objects[BlockTableId.Index];
            foreach (XElement block in drawing.Elements("Block"))
            {
                BlockTableRecord record = new BlockTableRecord { Name = (string)block.Attribute("name") };
                table.Records[record.Name] = Add(record);
                foreach (XElement reference in block.Elements("Reference"))
                {
                    BlockReference blockRef = new BlockReference { Name = record.Name };
                    record.References.Add(Add(blockRef));
                    foreach (XElement attribute in reference.Elements("Attribute"))
                        blockRef.AttributeCollection.Ids.Add(Add(new AttributeReference { Tag = (string)attribute.Attribute("tag"), TextString = (string)attribute.Attribute("value") }));
                }
            }
        }

        /// <summary>The whole file is read by ReadDwgFile, so nothing is left to load.</summary>
        public void CloseInput(bool closeFile) { }

        public void Dispose() { Objects.Clear(); }
    }

    public class TransactionManager
    {
        readonly Database _db;

        internal TransactionManager(Database db) { _db = db; }

        public Transaction StartOpenCloseTransaction() => new Transaction(_db);
    }

    public class Transaction : IDisposable
    {
        readonly Database _db;

        internal Transaction(Database db) { _db = db; }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (id.Db != _db)
                throw new InvalidOperationException("the object is not in this transaction's database");
            return _db.Objects[id.Index];
        }

        /// <summary>
        /// The body is empty in this stub, whereas in AutoCAD disposing a transaction ends it and
        /// aborts it if it was not committed.
        /// </summary>
        public void Dispose() { }
    }
}
