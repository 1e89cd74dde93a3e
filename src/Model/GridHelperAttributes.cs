/*
 * Property-only attributes that tag data model properties with grid display hints: hide the
 * column, give it a fixed width, or centre it.
 */
namespace BralaNex.Model
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class GridHiddenAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class GridColumnWidthAttribute : Attribute
    {
        private readonly int _width;

        public int Width => _width;

        public GridColumnWidthAttribute(int width)
        {
            _width = width;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class GridCentreAttribute : Attribute
    {
    }
}
