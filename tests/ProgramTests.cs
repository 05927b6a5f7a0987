using System.IO;
using Xunit;

namespace DBTextFinder.Tests
{
    /// <summary>The program's jobs, run as a user runs them, under Xvfb.</summary>
    public class ProgramTests
    {
        private readonly string folder = ProgramDriver.NewFolder();

        private string Config
        {
            get { return Path.Combine(folder, "DBTextFinder.exe.config"); }
        }

        [Fact]
        public void StartLoadsTheActiveConnectors()
        {
            Assert.Null(ProgramDriver.Start(folder, "Start"));
        }
    }
}
