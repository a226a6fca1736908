// Stand-in for LINQ to SQL (System.Data.Linq) stored in SQLite: the mapping attributes.
using System;

namespace System.Data.Linq.Mapping
{
    public enum AutoSync
    {
        Default,
        Always,
        Never,
        OnInsert,
        OnUpdate
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ColumnAttribute : Attribute
    {
        public ColumnAttribute()
        {
            CanBeNull = true;
        }

        public bool IsPrimaryKey { get; set; }
        public bool IsDbGenerated { get; set; }
        /// <summary>
        /// Table&lt;T&gt; never reads DbType; the column type comes from the property's CLR type.
        /// </summary>
        public string DbType { get; set; }
        public bool CanBeNull { get; set; }
        public AutoSync AutoSync { get; set; }
    }
}
