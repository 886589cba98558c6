/*
 * Reads pack drawings into side databases that are cached by pack id, lists each block's
 * non-constant attribute definitions, and copies a block into a target drawing when needed.
 * Attributes and EnsureBlock both go through Open, so a pack drawing that reads without error is
 * opened once and stays open until Dispose closes every cached database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;

namespace GarveVel.Palette.Acad
{
    /// <summary>
    /// One non-constant attribute definition of a pack block: its tag, prompt, default text, and
    /// whether it is visible.
    /// </summary>
    internal sealed class AttInfo
    {
        public string Tag = "", Prompt = "", Default = "";
        public bool Visible;
    }

    /// <summary>
    /// Lifts a named block out of an installed pack drawing and clones it
    /// into the active drawing with wblock + IdMapping.
    /// </summary>
    internal sealed class SymbolSource : IDisposable
    {
        /// <summary>
        /// Open side databases keyed by pack id, ignoring case; they are only released by Dispose.
        /// </summary>
        private readonly Dictionary<string, Database> _dbs = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Attribute lists keyed by "packId|blockName", so repeated lookups return the same list
        /// instance.
        /// </summary>
        private readonly Dictionary<string, List<AttInfo>> _atts = new Dictionary<string, List<AttInfo>>(StringComparer.OrdinalIgnoreCase);

        private Database Open(Pack pack)
        {
            if (_dbs.TryGetValue(pack.Id, out Database keep)) return keep;
            // Created without default objects and without a document, so it holds only what
            // ReadDwgFile loads.
            keep = new Database(false, true);
            try
            {
                keep.ReadDwgFile(Path.Combine(pack.Folder, pack.Dwg), FileOpenMode.OpenForReadAndReadShare, true, "");
                // Loads every object and releases the file, so the cached database does not depend
                // on the file afterwards.
                keep.CloseInput(true);
            }
            catch (Exception)
            {
                // A drawing that cannot be read is not cached, so it is closed here.
                keep.Dispose();
                throw;
            }
            _dbs[pack.Id] = keep;
            return keep;
        }

        public List<AttInfo> Attributes(PackSymbol sym)
        {
            string key = sym.Owner.Id + "|" + sym.Block;
            if (_atts.TryGetValue(key, out List<AttInfo> cached)) return cached;
            var result = new List<AttInfo>();
            Database db = Open(sym.Owner);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                // A block name the pack lacks gives an empty list, and that empty list is cached
                // too.
                if (bt.Has(sym.Block))
                    foreach (ObjectId id in (BlockTableRecord)tr.GetObject(bt[sym.Block], OpenMode.ForRead))
                        if (tr.GetObject(id, OpenMode.ForRead) is AttributeDefinition d && !d.Constant)
                            result.Add(new AttInfo { Tag = d.Tag, Prompt = d.Prompt,
                                Default = d.TextString, Visible = !d.Invisible });
                tr.Commit();
            }
            _atts[key] = result;
            return result;
        }

        /// <summary>The block's own id in the active drawing, cloning it first if needed.</summary>
        public ObjectId EnsureBlock(Database target, PackSymbol sym)
        {
            using (Transaction tr = target.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(target.BlockTableId, OpenMode.ForRead);
                // A block that already has this name in the target is reused as it is, without
                // comparing it to the pack's version.
                if (bt.Has(sym.Block))
                {
                    ObjectId have = bt[sym.Block];
                    tr.Commit();
                    return have;
                }
                tr.Commit();
            }

            Database src = Open(sym.Owner);
            ObjectId srcBtrId;
            using (Transaction tr = src.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(src.BlockTableId, OpenMode.ForRead);
                // Placement treats a null id as a failure and throws with the block name.
                if (!bt.Has(sym.Block)) return ObjectId.Null;
                srcBtrId = bt[sym.Block];
                tr.Commit();
            }

            var ids = new ObjectIdCollection();
            ids.Add(srcBtrId);
            var map = new IdMapping();
            // Ignore keeps any record of the same name already in the target instead of
            // overwriting it.
            src.WblockCloneObjects(ids, target.BlockTableId, map, DuplicateRecordCloning.Ignore, false);

            using (Transaction tr = target.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(target.BlockTableId, OpenMode.ForRead);
                // The new block's id is found again by name rather than read from the IdMapping.
                ObjectId cloned = bt.Has(sym.Block) ? bt[sym.Block] : ObjectId.Null;
                tr.Commit();
                return cloned;
            }
        }

        public void Dispose()
        {
            // Only the databases are released; the attribute cache keeps its lists.
            foreach (Database d in _dbs.Values) d.Dispose();
            _dbs.Clear();
        }
    }
}
