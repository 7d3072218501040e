// Stand-in for the SQLiteSugar ORM (not served by any registry here): the mapping attribute that
// src/Entity puts on its classes (TableName) and properties (ColumnName).
using System;

namespace SQLiteSugar
{
    /// <summary>
    /// On a class: the table it maps to. On a property: the column it maps to; properties without it
    /// (or without a ColumnName) are not columns.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class SugarMappingAttribute : Attribute
    {
        public string TableName { get; set; }

        public string ColumnName { get; set; }
    }
}
