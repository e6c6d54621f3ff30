using Host;
using Xunit;

namespace Game.Tests
{
    // The rules the world jobs rest on (issue 14).
    public class WorldRuleTests
    {
        [Fact]
        public void EmptyChatAndABarePrefixAreNotSentButAPrefixedLineGoesToItsChannel()
        {
            using (var run = new GameRun())
            {
                run.EnterWorld();
                foreach (string text in new[] { "", "s " })
                {
                    run.Click("btnChat");
                    run.Click("btnSay");
                    GameHost.Type("chatInput", text);
                    GameHost.Frames(5);
                }
                run.Click("btnChat");
                run.Click("btnShout");
                GameHost.Type("chatInput", "s anyone here?");

                Assert.True(run.Until(() => run.Server.World.m_chatLog.Count > 0, 5), "nothing was said");
                Assert.Equal(new[] { "2|Hero|anyone here?" }, run.Server.World.m_chatLog);
            }
        }
    }
}
