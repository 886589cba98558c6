/*
 * Checks the AutoCAD-facing parts of the palette without WPF: reading block attributes and copying
 * blocks into a drawing, placing a symbol with the jig in a shifted UCS, and the licence gate for
 * symbols. The drawing file in these tests holds JSON that maps each block name to its attribute
 * definitions.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using GarveVel.Palette;
using GarveVel.Palette.Acad;
using Xunit;

namespace GarveVel.Tests
{
    /// <summary>The plug-in's parts that run without WPF, on the AutoCAD stand-in.</summary>
    public class PluginTests
    {
        [Fact]
        public void SymbolSource_reads_attributes_and_clones_a_block_once()
        {
            using var tmp = new TempFolder();
            // RELAY has one visible, one invisible and one constant attribute. LAMP has none.
            File.WriteAllText(tmp.File("blocks.dwg"), @"{
                ""RELAY"": [ { ""tag"": ""TAG"", ""prompt"": ""Tag, e.g. -K1"", ""default"": ""-K?"" },
                             { ""tag"": ""PART"", ""prompt"": ""Part"", ""default"": ""X1"", ""invisible"": true },
                             { ""tag"": ""KIND"", ""default"": ""NO"", ""constant"": true } ],
                ""LAMP"": [] }");
            var pack = new Pack { Id = "p", Folder = tmp.Path, Dwg = "blocks.dwg" };
            PackSymbol Symbol(string block) => new PackSymbol { Block = block, Owner = pack };

            using var source = new SymbolSource();
            var relay = source.Attributes(Symbol("RELAY"));
            // The constant KIND attribute is left out of what the user is asked for.
            Assert.Equal(new[] { "TAG", "PART" }, relay.Select(a => a.Tag));
            Assert.Equal(("Tag, e.g. -K1", "-K?", true), (relay[0].Prompt, relay[0].Default, relay[0].Visible));
            Assert.Equal(("X1", false), (relay[1].Default, relay[1].Visible));
            Assert.Empty(source.Attributes(Symbol("MISSING")));

            var drawing = new Database(true, true);
            ObjectId first = source.EnsureBlock(drawing, Symbol("RELAY"));
            Assert.False(first.IsNull);
            // A second call returns the same id, because the block already exists in the drawing
            // and is not copied again.
            Assert.Equal(first, source.EnsureBlock(drawing, Symbol("RELAY")));
            using (Transaction tr = drawing.TransactionManager.StartTransaction())
            {
                var table = (BlockTable)tr.GetObject(drawing.BlockTableId, OpenMode.ForRead);
                // The new drawing's block table has three records, one of them RELAY.
                Assert.Equal(3, table.Count());
                var block = (BlockTableRecord)tr.GetObject(first, OpenMode.ForRead);
                // All three attribute definitions are copied into the block, the constant one too,
                // though Attributes leaves it out.
                Assert.Equal(3, block.Count());
            }
            // A block that is not in the source drawing gives a null id, not an exception.
            Assert.True(source.EnsureBlock(drawing, Symbol("MISSING")).IsNull);
        }

        [Fact]
        public void The_jig_puts_the_symbol_at_the_picked_point_of_a_moved_UCS()
        {
            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
            // Row-major matrix that moves the UCS origin to world (100, 50, 0).
            editor.CurrentUserCoordinateSystem = new Matrix3d(new double[] { 1, 0, 0, 100, 0, 1, 0, 50, 0, 0, 1, 0, 0, 0, 0, 1 });
            var bref = new BlockReference(Point3d.Origin, ObjectId.Null);
            var jig = new SymbolJig(bref, new List<KeyValuePair<AttributeReference, AttributeDefinition>>(),
                editor.CurrentUserCoordinateSystem, "Point", "Rotate", 0, 90);
            Assert.Equal(PromptStatus.OK, editor.Drag(jig).Status);
            // The position lands on the UCS origin in world coordinates, so the jig converts the
            // picked point from UCS to world.
            Assert.Equal((100.0, 50.0, 0.0), (bref.Position.X, bref.Position.Y, bref.Position.Z));
        }

        [Fact]
        public void Only_free_symbols_are_unlocked_while_nothing_was_activated()
        {
            // A symbol with an empty entitlement needs no licence.
            Assert.True(PaletteLicense.IsUnlocked(""));
            Assert.False(PaletteLicense.IsUnlocked("sample-pro"));
        }
    }
}
