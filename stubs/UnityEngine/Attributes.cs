// Stands in for UnityEngine's inspector attributes (markers only; SerializeField marks fields the scene loader fills).
using System;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// Ignores the text; Unity's HeaderAttribute keeps it in its header field.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute()
        {
        }

        public SpaceAttribute(float height)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public class InspectorNameAttribute : Attribute
    {
        public InspectorNameAttribute(string displayName)
        {
        }
    }
}
