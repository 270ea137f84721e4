using Quavoria.Project;
using Xunit;

namespace Quavoria.Project.Tests
{
    public class UiMessageTests
    {
        [Fact]
        public void MessageType_GivesTheLabelOfEachType()
        {
            Assert.Equal("(I)", UiMessage.MessageType((int)UiMessage.eType.Info));
            Assert.Equal("(E*)", UiMessage.MessageType((int)UiMessage.eType.Error));
        }
    }
}
