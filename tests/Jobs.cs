using System.Collections.Generic;
using System.Windows.Forms;
using DBTFCommons.Interfaces;
using static DBTextFinder.Tests.ProgramDriver;

namespace DBTextFinder.Tests
{
    /// <summary>Scripts that ProgramDriver plays in the running program.</summary>
    public static class Jobs
    {
        public static void Start(ProgramDriver p)
        {
            Check(p.Main.Text == "DBTextFinder", "title");
            Check(Get<ToolStripMenuItem>(p.Main, "MnuFile").Text == "File", "translated menu");
            List<IDBTFConnection> loaded = Get<List<IDBTFConnection>>(p.Main, "lstConnectors");
            Check(loaded.Count == 2, "two connectors loaded, not " + loaded.Count);
            Check(p.Messages.Count == 0, "no error at start");
        }
    }
}
