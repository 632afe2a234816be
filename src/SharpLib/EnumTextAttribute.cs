// Display text of an enum field.
using System;

namespace SharpLib
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumTextAttribute : Attribute
    {
        public string Text { get; }

        public EnumTextAttribute(string text)
        {
            Text = text;
        }
    }
}
