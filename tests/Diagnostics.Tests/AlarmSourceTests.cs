using System;
using System.Collections.Generic;
using Diagnostics.Sdk.Alarms;
using Xunit;

namespace Diagnostics.Tests
{
    public sealed class AlarmSourceTests
    {
        [Fact]
        public void TextReadsBackWithItsParentsAndKeysByValue()
        {
            var channel = new AlarmSource(AlarmSourceType.CaptureChannel, 2, new AlarmSource(AlarmSourceType.CaptureInput, 5));

            var parsed = AlarmSource.Parse(channel.ToString());

            Assert.Equal(AlarmSourceType.InputChannel, parsed.SourceType);
            Assert.Equal(5, parsed.Parent.Index);
            var alarms = new Dictionary<AlarmSource, int> { { channel, 1 } };
            Assert.True(alarms.ContainsKey(parsed));
            Assert.NotEqual(channel, new AlarmSource(AlarmSourceType.CaptureChannel, 2, new AlarmSource(AlarmSourceType.CaptureInput, 4)));
        }

        [Fact]
        public void PageNamesOfTheCommandLineAreRead()
        {
            Assert.Equal(new AlarmSource(AlarmSourceType.Card, 1, new AlarmSource(AlarmSourceType.Chassis)), AlarmSource.Parse("Chassis/GraphicsCard:1"));
            Assert.Throws<FormatException>(() => AlarmSource.Parse("Chassis:x"));
            Assert.Throws<FormatException>(() => AlarmSource.Parse("Nowhere:1"));
        }
    }
}
