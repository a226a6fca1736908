/*
 * LINQ to SQL context exposing the MetronomeSettings table of SettingsModel rows over the given
 * connection string.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace SubdivisionMetronome.Models
{
    public class SettingsDataContext : DataContext
    {
        public Table<SettingsModel> MetronomeSettings;

        public SettingsDataContext(string connectionString) : base(connectionString)
        { }
    }
}
