// Stand-in for the Dapper.Contrib package, which is not served here: only the attributes that
// MinoTo's contract classes carry ([Table], [Key], [ExplicitKey]). Nothing in this code base calls Dapper.Contrib's API.
using System;

namespace Dapper.Contrib.Extensions
{
    /// <summary>Names the table a class maps to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string tableName) { Name = tableName; }

        public string Name { get; set; }
    }

    /// <summary>Marks a key property.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }

    /// <summary>Marks a key property whose value the code sets, not the database.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExplicitKeyAttribute : Attribute
    {
    }
}
