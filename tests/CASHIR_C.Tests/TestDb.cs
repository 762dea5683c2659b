using System;
using System.IO;
using Xunit;

// Database keeps one static connection, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CASHIR_C.Tests
{
    /// Opens a fresh temporary database file for one test and closes and deletes it after.
    public abstract class TestDb : IDisposable
    {
        protected readonly string DbPath = Path.Combine(Path.GetTempPath(), "cashir-test-" + Guid.NewGuid().ToString("N") + ".db");

        protected TestDb()
        {
            Database.Close();
            Assert.True(Database.Open(DbPath), Database.LastError);
        }

        public void Dispose()
        {
            Database.Close();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { File.Delete(DbPath); } catch { }
        }
    }
}
