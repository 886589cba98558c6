using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace GarveVel.Palette.Acad
{
    /// <summary>
    /// Inserts a pack symbol as a real AutoCAD block reference with visible
    /// ATTRIB values.
    /// </summary>
    internal static class Placement
    {
        /// <summary>Generic attribute prompt that carries no sample tag.</summary>
        private const string GenericPrompt = "Tag, e.g. -Q1";

        /// <summary>
        /// Handed from Request to Run across the command boundary; Run clears it so each request is
        /// placed by exactly one command invocation.
        /// </summary>
        private static PlacementRequest _pending;

        /// <summary>Stores the request and starts the command.</summary>
        public static void Request(PlacementRequest request)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            // Set before the command string is queued, because Run reads it when AutoCAD executes
            // the command later.
            _pending = request;
            doc.Window.Focus();
            // ESC cancels whatever command is running, _ English verb forces
            // AutoCAD's own command even under a localized verb set.
            doc.SendStringToExecute("\x1b" + "\x1b" + "_.CXSYMPLACE ", true, false, false);
        }

        /// <summary>The command entry point (English name regardless of locale).</summary>
        public static void Run()
        {
            // Take and clear the request first, so a stray CXSYMPLACE typed later does nothing
            // instead of repeating the last placement.
            var request = _pending;
            _pending = null;
            if (request == null) return;
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            string locale = PaletteApp.Locale;
            Editor ed = doc.Editor;
            // Counts rotation steps; PlaceOne writes the jig's final step back so the next repeat
            // starts at the same angle.
            int step = 0; // the rotation carries over to the next placement

            try
            {
                // Repeats until a placement is cancelled, refused or fails, or after one placement
                // when Repeat is off.
                do { } while (PlaceOne(doc, request, locale, ref step) && request.Repeat);
            }
            catch (System.Exception e)
            {
                ed.WriteMessage("\n" + Strings.Get("placeFailed", locale) + " " + e.Message + "\n");
            }
        }

        private static bool PlaceOne(Document doc, PlacementRequest req, string locale, ref int step)
        {
            Database db = doc.Database;
            PackSymbol sym = req.Symbol;

            // A locked symbol ends the repeat loop too, because false is returned.
            if (!PaletteLicense.IsUnlocked(sym.RequiredEntitlement))
            {
                doc.Editor.WriteMessage("\n" + Strings.Get("lockedTitle", locale) + ": " + sym.Owner.Family + "\n");
                return false;
            }
            SymbolSource src = PaletteApp.Source;
            List<AttInfo> infos = src.Attributes(sym);
            ObjectId srcBtrId = src.EnsureBlock(db, sym);
            // The exception message is the block name, which Run prints after the failure text.
            if (srcBtrId.IsNull) throw new System.InvalidOperationException(sym.Block);

            bool paperSpace = db.CurrentSpaceId == SymbolUtilityServices.GetBlockPaperSpaceId(db);
            // DIMSCALE may come back as a boxed numeric type, so it is converted with the
            // invariant culture rather than cast.
            double dimscale = Convert.ToDouble(Application.GetSystemVariable("DIMSCALE"), CultureInfo.InvariantCulture);
            double scale = SymbolScale.Resolve(
                req.ScaleChoice, dimscale, paperSpace, sym.Owner.ScaleMode, UnitScale(db.Insunits));

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                // The reference starts at the origin with no rotation; the jig sets its position,
                // normal and rotation later.
                var bref = new BlockReference(Point3d.Origin, srcBtrId) { ScaleFactors = new Scale3d(scale) };
                space.AppendEntity(bref);
                tr.AddNewlyCreatedDBObject(bref, true);

                // one attribute reference per non-constant ATTDEF, starting
                // with the definition's default text
                var copies = new List<KeyValuePair<AttributeReference, AttributeDefinition>>();
                // Attributes come from the block definition in this drawing, which may be an
                // existing block of the same name rather than the pack's copy.
                var defBtr = (BlockTableRecord)tr.GetObject(srcBtrId, OpenMode.ForRead);
                foreach (ObjectId refBtrId in defBtr)
                    if (tr.GetObject(refBtrId, OpenMode.ForRead) is AttributeDefinition def && !def.Constant)
                    {
                        var att = new AttributeReference();
                        // Positions the attribute for the current block transform; ApplyTo repeats
                        // this after every move.
                        att.SetAttributeFromBlock(def, bref.BlockTransform);
                        att.TextString = def.TextString;
                        bref.AttributeCollection.AppendAttribute(att);
                        tr.AddNewlyCreatedDBObject(att, true);
                        copies.Add(new KeyValuePair<AttributeReference, AttributeDefinition>(att, def));
                    }

                // number the TAG attribute after the tags already in the drawing
                AttributeReference tagAtt = copies.FirstOrDefault(
                    p => p.Key.Tag.Equals("TAG", StringComparison.OrdinalIgnoreCase)).Key;
                // Symbols without a TAG attribute are not numbered.
                if (tagAtt != null)
                {
                    AttInfo tag = infos.FirstOrDefault(a => a.Tag.Equals("TAG", StringComparison.OrdinalIgnoreCase));
                    string prompt = tag?.Prompt ?? "";
                    // the symbol's own tag, else a default with digits in it,
                    // else a sample taken from a non-generic prompt
                    string seed = sym.Tag;
                    // A default without digits gives no counter to continue, so it is not used as
                    // a seed.
                    if (seed.Length == 0 && tag != null && tag.Default.Any(char.IsDigit))
                        seed = tag.Default;
                    // The generic prompt holds a sample tag that is not the symbol's own, so it
                    // must never seed the numbering.
                    if (seed.Length == 0 && !prompt.Equals(GenericPrompt, StringComparison.OrdinalIgnoreCase))
                        seed = TagNumbering.SampleFromPrompt(prompt);
                    if (seed.Length > 0)
                        tagAtt.TextString = TagNumbering.Next(
                            TagNumbering.PrefixOf(seed),
                            TagsInDrawing(db, tr, bref.ObjectId),
                            TagNumbering.FirstOf(seed));
                }
                // carry the other answered attributes (voltage and so on)
                foreach (KeyValuePair<AttributeReference, AttributeDefinition> pair in copies)
                {
                    // TAG is never carried, otherwise every repeat would copy the previous number
                    // instead of counting on.
                    if (!pair.Key.Tag.Equals("TAG", StringComparison.OrdinalIgnoreCase)
                        && req.Carry.TryGetValue(pair.Key.Tag, out string keep))
                        pair.Key.TextString = keep;
                }

                Editor ed = doc.Editor;
                var jig = new SymbolJig(bref, copies, ed.CurrentUserCoordinateSystem,
                    Strings.Get("pointPrompt", locale), Strings.Get("rotateKeyword", locale), step,
                    Math.Max(1, sym.Owner.RotateStep));
                PromptResult pr;
                // A keyword or empty answer only turns the symbol, so dragging goes on until a
                // point is picked or the prompt is cancelled.
                do { pr = ed.Drag(jig); }
                while (pr.Status == PromptStatus.Keyword || pr.Status == PromptStatus.None);
                // Kept even on cancel, so the rotation still carries over.
                step = jig.Step;

                // Aborting discards the reference and its attributes appended above; cancelling
                // ends the repeat loop.
                if (pr.Status != PromptStatus.OK) { tr.Abort(); return false; }
                // The angle here must match the jig's step size, so the same at-least-1 guard is
                // applied to RotateStep.
                SymbolJig.ApplyTo(bref, copies, jig.Position, jig.Step,
                    ed.CurrentUserCoordinateSystem,
                    Math.Max(1, sym.Owner.RotateStep) * Math.PI / 180.0);

                if (req.AskAttributes && copies.Count > 0)
                {
                    var rows = copies.Select(p =>
                    {
                        // First throws if a TAG in the drawing's block has no match in the pack's
                        // attribute list, for example when an existing block of that name differs
                        // from the pack.
                        AttInfo info = infos.First(a => a.Tag.Equals(p.Key.Tag, StringComparison.OrdinalIgnoreCase));
                        return new AttRow { Tag = info.Tag, Prompt = info.Prompt,
                            Visible = info.Visible, Value = p.Key.TextString };
                    }).ToList();
                    var attDlg = new AttributeDialog(
                        sym.Display(locale), rows, locale);
                    // A null dialog result counts as cancel.
                    if ((Application.ShowModalWindow(attDlg) ?? false) == false)
                    {
                        tr.Abort();
                        return false;
                    }
                    for (int i = 0; i < copies.Count; i++)
                    {
                        // Answers except TAG are kept on the request so the next repeated symbol
                        // starts with them.
                        if (!copies[i].Key.Tag.Equals("TAG", StringComparison.OrdinalIgnoreCase))
                            req.Carry[copies[i].Key.Tag] = rows[i].Value;
                        copies[i].Key.TextString = rows[i].Value;
                        // Needed after the text changes, because aligned or fitted attributes
                        // would otherwise keep the old text's geometry.
                        copies[i].Key.AdjustAlignment(db);
                    }
                }
                tr.Commit();
            }
            return true;
        }

        /// <summary>
        /// Texts of the TAG attributes on the block references in every
        /// layout of the drawing, skipping the given one, so repeated
        /// insertion auto-numbers.
        /// </summary>
        private static IEnumerable<string> TagsInDrawing(Database db, Transaction tr, ObjectId skip)
        {
            var found = new List<string>();
            foreach (ObjectId blockId in (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))
            {
                var btr = (BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead);
                // Only model space and paper layouts are searched, so tags inside nested block
                // definitions are not counted.
                if (!btr.IsLayout) continue;
                foreach (ObjectId entId in btr)
                {
                    // Checks the class from the id before opening, so non-reference entities are
                    // never opened.
                    if (entId == skip || !entId.ObjectClass.IsDerivedFrom(RXObject.GetClass(typeof(BlockReference))))
                        continue;
                    var br = (BlockReference)tr.GetObject(entId, OpenMode.ForRead);
                    foreach (ObjectId attId in br.AttributeCollection)
                    {
                        var att = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);
                        if (att.Tag.Equals("TAG", StringComparison.OrdinalIgnoreCase)) found.Add(att.TextString);
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Drawing units per millimetre for the drawing's insertion units.
        /// </summary>
        private static double UnitScale(UnitsValue units)
        {
            switch (units)
            {
                case UnitsValue.Centimeters: return 0.1;
                case UnitsValue.Meters: return 0.001;
                case UnitsValue.Inches: return 1 / 25.4;
                case UnitsValue.Feet: return 1 / 304.8;
                // Example: Inches gives 1/25.4, so a 10 mm symbol becomes about 0.39 drawing
                // units.
                default: return 1.0;   // millimetres and anything else
            }
        }
    }

    /// <summary>
    /// The GarveVel ribbon tab with the button that opens the palette.
    /// </summary>
    internal static class RibbonEntry
    {
        private const string TabId = "GARVEVEL_TAB";

        /// <summary>Build once ribbon services are up; false means retry.</summary>
        public static bool TryAdd(string locale)
        {
            RibbonControl ribbon = ComponentManager.Ribbon;
            // The ribbon may not exist yet at load time; the caller retries on false.
            if (ribbon == null) return false;
            // Adding the tab twice is avoided when TryAdd is retried or called again.
            if (ribbon.Tabs.Any(t => t.Id == TabId)) return true;

            var panel = new RibbonPanelSource { Title = Strings.Get("ribbonPanel", locale) };
            panel.Items.Add(new RibbonButton
            {
                Text = Strings.Get("ribbonButton", locale),
                ShowText = true,
                ShowImage = true,
                Size = RibbonItemSize.Large,
                Orientation = System.Windows.Controls.Orientation.Vertical,
                CommandHandler = new Handler(),
                ToolTip = Strings.Get("ribbonTip", locale),
                LargeImage = Icon(32),
                Image = Icon(16),
            });
            var tab = new RibbonTab { Title = "GarveVel", Id = TabId };
            tab.Panels.Add(new RibbonPanel { Source = panel });
            ribbon.Tabs.Add(tab);
            return true;
        }

        /// <summary>
        /// The embedded icon.png decoded at the given width, or null when it
        /// is missing or cannot be read.
        /// </summary>
        internal static BitmapImage Icon(int size)
        {
            try
            {
                using (Stream s = System.Reflection.Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream("icon.png"))
                {
                    if (s == null) return null;
                    // The bytes are copied out because the resource stream is disposed when the
                    // using block ends, before WPF could read it lazily.
                    var buffer = new MemoryStream();
                    s.CopyTo(buffer);
                    buffer.Position = 0;
                    var bmp = new BitmapImage();
                    bmp.BeginInit();
                    // OnLoad decodes during EndInit, so the image needs no open stream afterwards.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.DecodePixelWidth = size;
                    bmp.StreamSource = buffer;
                    bmp.EndInit();
                    // Freezing makes the bitmap usable from threads other than the one that
                    // created it.
                    bmp.Freeze();
                    return bmp;
                }
            }
            catch (System.Exception) { return null; }
        }

        private sealed class Handler : ICommand
        {
            /// <summary>
            /// CanExecute is always true, so no change event is ever raised.
            /// </summary>
            public event System.EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) { return true; }
            public void Execute(object parameter) { PaletteApp.RunFromRibbon(); }
        }
    }

    /// <summary>
    /// Rubber-band jig: drag the symbol around, take the Rotate keyword (or
    /// just Enter) to turn it by one step. The jig's points come in WCS;
    /// normal and rotation are taken from the current UCS on every move, so
    /// the symbol follows the construction plane.
    /// </summary>
    internal sealed class SymbolJig : EntityJig
    {
        private readonly BlockReference _br;
        private readonly List<KeyValuePair<AttributeReference, AttributeDefinition>> _atts;
        private readonly Matrix3d _ucs;
        private readonly string _prompt;
        private readonly string _rotateWord;
        private Point3d _pos;
        private readonly double _stepRad;
        private readonly int _stepsPerTurn;
        private int _step;

        /// <summary>
        /// The rotation starts at the given step count; a step is the
        /// configured rotation increment in degrees.
        /// </summary>
        public SymbolJig(BlockReference br,
            List<KeyValuePair<AttributeReference, AttributeDefinition>> atts,
            Matrix3d ucs, string prompt, string rotateWord, int initialStep,
            int stepDegrees)
            : base(br)
        {
            _br = br; _atts = atts; _ucs = ucs; _prompt = prompt; _rotateWord = rotateWord;
            _stepRad = stepDegrees * Math.PI / 180.0;
            // Example: a 90 degree step gives 4 positions; a step that does not divide 360 gives a
            // truncated count, so the last step up to a full turn is smaller.
            _stepsPerTurn = 360 / stepDegrees;
            // The modulo keeps a count carried from a symbol with finer steps inside this symbol's
            // range.
            _step = initialStep % _stepsPerTurn;
        }

        public int Step { get { return _step; } }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var opts = new JigPromptPointOptions();
            opts.UserInputControls = UserInputControls.Accept3dCoordinates
                | UserInputControls.NullResponseAccepted;
            opts.SetMessageAndKeywords("\n" + _prompt + ": ", "Rotate");
            // Enter with no point picks the default Rotate keyword, so an empty answer turns the
            // symbol too.
            opts.Keywords.Default = "Rotate";
            opts.Keywords[0].DisplayName = _rotateWord;

            PromptPointResult pr = prompts.AcquirePoint(opts);
            switch (pr.Status)
            {
                case PromptStatus.Keyword:
                case PromptStatus.None:   // an empty answer turns it as well
                    _step = (_step + 1) % _stepsPerTurn;
                    return SamplerStatus.OK;

                case PromptStatus.OK:
                    // Unmoved cursor returns NoChange so AutoCAD skips a redraw.
                    if (pr.Value.IsEqualTo(_pos, Tolerance.Global))
                        return SamplerStatus.NoChange;
                    _pos = pr.Value;
                    return SamplerStatus.OK;
            }
            // Any other status, such as Cancel, ends the drag.
            return SamplerStatus.Cancel;
        }

        protected override bool Update()
        {
            ApplyTo(_br, _atts, _pos, _step, _ucs, _stepRad);
            return true;
        }

        /// <summary>Set position from a WCS point, and normal and rotation from the UCS.</summary>
        public static void ApplyTo(BlockReference br,
            List<KeyValuePair<AttributeReference, AttributeDefinition>> atts,
            Point3d posWcs, int step, Matrix3d ucs, double stepRad)
        {
            br.Position = posWcs;
            // The block's normal follows the UCS Z axis, so the symbol lies in the current
            // construction plane.
            br.Normal = Vector3d.ZAxis.TransformBy(ucs);
            Vector3d wcsXAxis = Vector3d.XAxis.TransformBy(ucs);
            // The UCS X axis angle measured in the block's own plane; rotation steps are added on
            // top of it.
            double ucsAngle = wcsXAxis.AngleOnPlane(new Plane(Point3d.Origin, br.Normal));
            br.Rotation = ucsAngle + step * stepRad;

            // re-place the attributes from their definitions
            foreach (var pair in atts)
            {
                // SetAttributeFromBlock resets the text to the definition's value, so the current
                // text is saved and restored.
                string typed = pair.Key.TextString;   // keep whatever text the attribute already has
                pair.Key.SetAttributeFromBlock(pair.Value, br.BlockTransform);
                pair.Key.TextString = typed;
            }
        }

        public Point3d Position { get { return _pos; } }
    }
}
