/*
 * Checks that the runtime log keeps only its latest messages and hands them out once. ActivateLogR
 * gets 2 and three messages are logged, so the assertions expect the first to be gone. A second
 * read returns only the "00:EMPTY" marker.
 */
using System.Threading;
using QualeVel.Internals;
using Xunit;

namespace DorraBex.Tests
{
    public class RuntimeLogTests
    {
        [Fact]
        public void RuntimeLogKeepsTheLastMessagesAndHandsThemOutOnce()
        {
            SynelixLoggerBase.ActivateLogR(2);
            var log = SynelixLoggerBase.R;
            log.LogR(1, "first");
            Thread.Sleep(300);
            log.LogR(2, "second");
            Thread.Sleep(300);
            log.LogR(3, "third");
            Thread.Sleep(300);

            string messages = log.GetCurrentMessages();
            Assert.DoesNotContain("first", messages);
            Assert.Contains("0x0002 : second", messages);
            Assert.Contains("0x0003 : third", messages);
            Assert.Equal("00:EMPTY", log.GetCurrentMessages());
        }
    }
}
