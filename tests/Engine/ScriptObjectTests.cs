using Microsoft.Extensions.Logging;
using Xunit;

namespace Tests.Engine
{
    // A script read without a parent has no context and no logger; logging on it writes nothing
    // instead of failing.
    public class ScriptObjectTests
    {
        private class ParentlessImportScript : Experimentation.ImportScript
        {
            public ParentlessImportScript() : base(null)
            {
            }

            public void Write(string message, LogLevel level) => Log(message, level);
        }

        [Fact]
        public void LogWithoutParentWritesNothing()
        {
            var script = new ParentlessImportScript();
            script.Write("debug", LogLevel.Debug);
            script.Write("information", LogLevel.Information);
        }
    }
}
