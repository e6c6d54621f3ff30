// Part of the stand-in for the UnityEngine engine.
using System;

namespace UnityEngine
{
    // Marks a private field the engine saves and loads with the object (and fills on a blank prefab).
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class Header : Attribute
    {
        public readonly string header;

        public Header(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextArea : Attribute
    {
        public readonly int minLines;
        public readonly int maxLines;

        public TextArea(int minLines, int maxLines) { this.minLines = minLines; this.maxLines = maxLines; }
    }

    // Components the engine adds with this one.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type requiredComponent;

        public RequireComponent(Type requiredComponent) { this.requiredComponent = requiredComponent; }
    }
}
