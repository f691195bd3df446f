/*
 * Checks that FWLog.GetFullStackTrace starts with the outer message, puts the inner message after
 * a blank line, and returns an empty string for null.
 */
using System;
using Melrovio.DallaTra.Log.core.log;
using Xunit;

namespace MelrovioDallaTra.Tests
{
    public class LogRulesTests
    {
        [Fact]
        public void FullStackTrace_WalksInnerExceptions()
        {
            var ex = new InvalidOperationException("fora", new ArgumentException("dentro"));
            var text = FWLog.GetFullStackTrace(ex);
            Assert.StartsWith("fora", text);
            Assert.Contains(Environment.NewLine + Environment.NewLine + "dentro", text);
            Assert.Equal("", FWLog.GetFullStackTrace(null));
        }
    }
}
