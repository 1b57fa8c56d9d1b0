using System;

namespace Brinetor
{
    /// <summary>
    /// Inspector hint: shows an enum field as a grid of the given number of columns.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumGridAttribute : Attribute
    {
        public int columns;

        public EnumGridAttribute(int columns)
        {
            this.columns = columns;
        }
    }
}
