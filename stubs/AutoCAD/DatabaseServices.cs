// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices), not AutoCAD itself: an
// in-memory drawing with only the members the plug-in calls. A new default drawing holds model
// and paper space. Database.ReadDwgFile reads the stand-in's own plain form of a drawing, never a
// real DWG: a JSON object mapping each block name to its attribute definitions, for example
//   { "RELAY": [ { "tag": "TAG", "prompt": "Tag, e.g. -K1", "default": "-K?", "invisible": false, "constant": false } ] }
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }

    public enum FileOpenMode { OpenForReadAndReadShare }

    public enum DuplicateRecordCloning { Ignore }

    public enum UnitsValue { Undefined, Inches, Feet, Millimeters, Centimeters, Meters }

    /// <summary>Names one object of a drawing; the null id names none.</summary>
    public struct ObjectId : IEquatable<ObjectId>
    {
        internal readonly DBObject Target;

        internal ObjectId(DBObject target)
        {
            Target = target;
        }

        public static ObjectId Null => default(ObjectId);

        public bool IsNull => Target == null;

        public RXClass ObjectClass => RXObject.GetClass(Target.GetType());

        public bool Equals(ObjectId other) => ReferenceEquals(Target, other.Target);

        public override bool Equals(object obj) => obj is ObjectId other && Equals(other);

        public override int GetHashCode() => Target == null ? 0 : Target.GetHashCode();

        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);

        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
    }

    public sealed class ObjectIdCollection : List<ObjectId>
    {
    }

    public sealed class IdMapping
    {
    }

    public abstract class DBObject : IDisposable
    {
        public ObjectId ObjectId { get; internal set; }

        /// <summary>The record that holds this entity, so an aborted transaction can take it out.</summary>
        internal BlockTableRecord OwnerRecord;

        public void Dispose()
        {
        }
    }

    public abstract class Entity : DBObject
    {
    }

    public sealed class BlockTable : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<BlockTableRecord> _records = new List<BlockTableRecord>();

        public bool Has(string name) => _records.Any(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

        public ObjectId this[string name] =>
            _records.First(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)).ObjectId;

        internal ObjectId Add(BlockTableRecord record)
        {
            record.ObjectId = new ObjectId(record);
            _records.Add(record);
            return record.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() => _records.Select(r => r.ObjectId).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<Entity> _entities = new List<Entity>();

        public string Name { get; set; } = "";

        public bool IsLayout { get; set; }

        public ObjectId AppendEntity(Entity entity)
        {
            entity.ObjectId = new ObjectId(entity);
            entity.OwnerRecord = this;
            _entities.Add(entity);
            return entity.ObjectId;
        }

        internal void Remove(Entity entity) => _entities.Remove(entity);

        public IEnumerator<ObjectId> GetEnumerator() => _entities.Select(e => e.ObjectId).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class AttributeDefinition : Entity
    {
        public string Tag { get; set; } = "";

        public string Prompt { get; set; } = "";

        public string TextString { get; set; } = "";

        public bool Invisible { get; set; }

        public bool Constant { get; set; }
    }

    public sealed class AttributeReference : Entity
    {
        public string Tag { get; set; } = "";

        public string TextString { get; set; } = "";

        /// <summary>Takes the tag and text of the definition; the stand-in keeps no geometry.</summary>
        public void SetAttributeFromBlock(AttributeDefinition definition, Matrix3d blockTransform)
        {
            Tag = definition.Tag;
            TextString = definition.TextString;
        }

        public void AdjustAlignment(Database database)
        {
        }
    }

    public sealed class AttributeCollection : IEnumerable<ObjectId>
    {
        private readonly List<AttributeReference> _attributes = new List<AttributeReference>();

        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            attribute.ObjectId = new ObjectId(attribute);
            _attributes.Add(attribute);
            return attribute.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() => _attributes.Select(a => a.ObjectId).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class BlockReference : Entity
    {
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
        }

        public Point3d Position { get; set; }

        public Vector3d Normal { get; set; } = Vector3d.ZAxis;

        public double Rotation { get; set; }

        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);

        public AttributeCollection AttributeCollection { get; } = new AttributeCollection();

        /// <summary>Scale, then rotation about Z, then the move to the position.</summary>
        public Matrix3d BlockTransform
        {
            get
            {
                double c = Math.Cos(Rotation), s = Math.Sin(Rotation);
                Scale3d k = ScaleFactors;
                return new Matrix3d(new[]
                {
                    c * k.X, -s * k.Y, 0, Position.X,
                    s * k.X, c * k.Y, 0, Position.Y,
                    0, 0, k.Z, Position.Z,
                    0, 0, 0, 1,
                });
            }
        }
    }

    public sealed class Transaction : IDisposable
    {
        private readonly List<DBObject> _created = new List<DBObject>();
        private bool _ended;

        public DBObject GetObject(ObjectId id, OpenMode mode) =>
            id.Target ?? throw new InvalidOperationException("The null object id names no object.");

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add) _created.Add(obj);
        }

        public void Commit() => _ended = true;

        /// <summary>Takes the entities this transaction added out of their records again.</summary>
        public void Abort()
        {
            foreach (DBObject obj in _created)
            {
                if (obj is Entity entity) entity.OwnerRecord?.Remove(entity);
            }
            _ended = true;
        }

        public void Dispose()
        {
            if (!_ended) Abort();
        }
    }

    public sealed class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockPaperSpaceId(Database database) => database.PaperSpaceId;
    }

    public sealed class Database : IDisposable
    {
        private readonly BlockTable _blocks = new BlockTable();

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            _blocks.ObjectId = new ObjectId(_blocks);
            if (buildDefaultDrawing)
            {
                CurrentSpaceId = _blocks.Add(new BlockTableRecord { Name = "*Model_Space", IsLayout = true });
                PaperSpaceId = _blocks.Add(new BlockTableRecord { Name = "*Paper_Space", IsLayout = true });
            }
        }

        internal ObjectId PaperSpaceId { get; }

        public ObjectId BlockTableId => _blocks.ObjectId;

        public ObjectId CurrentSpaceId { get; set; }

        public UnitsValue Insunits { get; set; } = UnitsValue.Millimeters;

        public TransactionManager TransactionManager { get; } = new TransactionManager();

        [DataContract]
        private sealed class AttributeData
        {
            [DataMember(Name = "tag")] public string Tag { get; set; }
            [DataMember(Name = "prompt")] public string Prompt { get; set; }
            [DataMember(Name = "default")] public string Default { get; set; }
            [DataMember(Name = "invisible")] public bool Invisible { get; set; }
            [DataMember(Name = "constant")] public bool Constant { get; set; }
        }

        /// <summary>Reads the stand-in's plain drawing form (see the top of this file) into block definitions.</summary>
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            var serializer = new DataContractJsonSerializer(typeof(Dictionary<string, List<AttributeData>>),
                new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
            Dictionary<string, List<AttributeData>> blocks;
            using (var stream = File.OpenRead(fileName))
            {
                blocks = (Dictionary<string, List<AttributeData>>)serializer.ReadObject(stream);
            }
            foreach (var block in blocks)
            {
                var record = new BlockTableRecord { Name = block.Key };
                foreach (AttributeData a in block.Value)
                {
                    record.AppendEntity(new AttributeDefinition
                    {
                        Tag = a.Tag ?? "", Prompt = a.Prompt ?? "", TextString = a.Default ?? "", Invisible = a.Invisible, Constant = a.Constant,
                    });
                }
                _blocks.Add(record);
            }
        }

        public void CloseInput(bool closeFile)
        {
        }

        /// <summary>
        /// Copies block definitions with their attribute definitions into the target's block table,
        /// keeping a block the target already has (Ignore, the one cloning the stand-in knows).
        /// </summary>
        public void WblockCloneObjects(ObjectIdCollection ids, ObjectId owner, IdMapping mapping,
            DuplicateRecordCloning cloning, bool deferTranslation)
        {
            var table = (BlockTable)owner.Target;
            foreach (ObjectId id in ids)
            {
                var source = (BlockTableRecord)id.Target;
                if (table.Has(source.Name)) continue;
                var copy = new BlockTableRecord { Name = source.Name };
                foreach (ObjectId entityId in source)
                {
                    if (entityId.Target is AttributeDefinition d)
                    {
                        copy.AppendEntity(new AttributeDefinition
                        {
                            Tag = d.Tag, Prompt = d.Prompt, TextString = d.TextString, Invisible = d.Invisible, Constant = d.Constant,
                        });
                    }
                }
                table.Add(copy);
            }
        }

        public void Dispose()
        {
        }
    }
}
