using System;
using System.ServiceModel;
using Diagnostics.ViewModels;
using Xunit;

namespace Diagnostics.Tests
{
    public sealed class ErrorViewModelTests
    {
        [Fact]
        public void EachKindOfFailureGetsItsTexts()
        {
            Assert.Equal("Failed to Connect", new ErrorViewModel(new EndpointNotFoundException()).ErrorHeading);
            Assert.Equal("Lost Connection", new ErrorViewModel(new CommunicationException()).ErrorHeading);
            Assert.Equal("Lost Connection", new ErrorViewModel(new TimeoutException()).ErrorHeading);

            var other = new ErrorViewModel(new InvalidOperationException("Broken."));
            Assert.Equal("An Error Occurred", other.ErrorHeading);
            Assert.Equal("Broken.", other.ErrorText);
            Assert.True(other.ShowErrorInfoButtons);
        }
    }
}
