// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Runtime), not AutoCAD itself: the plug-in's
// entry point, command attributes and run-time classes.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>What AutoCAD calls when it loads and unloads a plug-in.</summary>
    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    public static class RXObject
    {
        public static RXClass GetClass(Type type) => new RXClass(type);
    }

    public sealed class RXClass
    {
        private readonly Type _type;

        internal RXClass(Type type)
        {
            _type = type;
        }

        public bool IsDerivedFrom(RXClass other) => other._type.IsAssignableFrom(_type);
    }
}
