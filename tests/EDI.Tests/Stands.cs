using System.IO;
using Utility;
using Xunit;

namespace EDI.Tests
{
    [CollectionDefinition("stand-ins", DisableParallelization = true)]
    public class StandsCollection { }

    /// <summary>
    /// The stand-ins started by stubs/start.sh: reloads the store database and the head office's data.
    /// </summary>
    public static class Stands
    {
        public static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            string dir = System.AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "EDI.slnx")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }

        public static void Reset()
        {
            new OdbcHelper().ExecuteNonQuery("drop schema public cascade; create schema public;"
                + File.ReadAllText(Path.Combine(Root, "src/DAL/Schema.sql")) + File.ReadAllText(Path.Combine(Root, "stubs/store.sql")));
        }
    }
}
