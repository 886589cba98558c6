// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.EditorInput), not AutoCAD itself. There is
// no pointer or command line here: a drag samples the jig once, at the origin of the UCS, and
// takes that point.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// Unlike AutoCAD, which can return Keyword or None from a drag or a point prompt, these
    /// classes only ever report OK or Cancel: Drag returns Cancel only when the sampler does, and
    /// AcquirePoint always returns OK.
    /// </summary>
    public enum PromptStatus { OK, None, Keyword, Cancel }

    public enum SamplerStatus { OK, NoChange, Cancel }

    [Flags]
    public enum UserInputControls { Accept3dCoordinates = 1, NullResponseAccepted = 2 }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status)
        {
            Status = status;
        }

        public PromptStatus Status { get; }
    }

    public sealed class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public sealed class Keyword
    {
        public string DisplayName { get; set; } = "";
    }

    public sealed class KeywordCollection
    {
        private readonly List<Keyword> _keywords = new List<Keyword>();

        public string Default { get; set; } = "";

        public Keyword this[int index] => _keywords[index];

        internal void Add(string name) => _keywords.Add(new Keyword { DisplayName = name });
    }

    public sealed class JigPromptPointOptions
    {
        public UserInputControls UserInputControls { get; set; }

        public KeywordCollection Keywords { get; } = new KeywordCollection();

        public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
        {
            // The first argument is ignored here, unlike AutoCAD, which takes the prompt message
            // and the keywords' display names from it, so only the global names become keywords.
            foreach (string name in globalKeywords.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) Keywords.Add(name);
        }
    }

    public sealed class JigPrompts
    {
        private readonly Matrix3d _ucs;

        internal JigPrompts(Matrix3d ucs)
        {
            _ucs = ucs;
        }

        /// <summary>The origin of the UCS, in world coordinates as AutoCAD gives a jig's points.</summary>
        public PromptPointResult AcquirePoint(JigPromptPointOptions options) =>
            new PromptPointResult(PromptStatus.OK, Point3d.Origin.TransformBy(_ucs));
    }

    public abstract class Jig
    {
        protected abstract SamplerStatus Sampler(JigPrompts prompts);

        protected abstract bool Update();

        internal SamplerStatus Sample(JigPrompts prompts) => Sampler(prompts);

        internal void Apply() => Update();
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity)
        {
        }
    }

    public sealed class Editor
    {
        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        public void WriteMessage(string message) => Console.Write(message);

        public PromptResult Drag(Jig jig)
        {
            if (jig.Sample(new JigPrompts(CurrentUserCoordinateSystem)) == SamplerStatus.Cancel) return new PromptResult(PromptStatus.Cancel);
            jig.Apply();
            return new PromptResult(PromptStatus.OK);
        }
    }
}
