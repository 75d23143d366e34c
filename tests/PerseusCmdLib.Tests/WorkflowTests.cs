using System.IO;
using Xunit;

namespace PerseusCmdLib.Tests
{
    public class WorkflowTests
    {
        [Fact]
        public void Trivial()
        {
            Assert.True(File.Exists(typeof(WorkflowTests).Assembly.Location));
        }
    }
}
