/*
 * Attaches a text argument to enum members, and AttributeUsage limits it to fields.
 */
using System;

namespace SharpLib
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumTextAttribute : Attribute
    {
        public EnumTextAttribute(string text)
        {
        }
    }
}
