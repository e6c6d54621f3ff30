using System;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class ScratchProbe
    {
        readonly ITestOutputHelper o;
        public ScratchProbe(ITestOutputHelper o) { this.o = o; }
        [Fact]
        public void Probe()
        {
            using (var run = new GameRun())
            {
                run.EnterWorld();
                GameHost.Frames(30);
                o.WriteLine("player " + CGame.ThePlayer.GetPos() + " root " + CGame.ThePlayer.GetModelBase().m_rootObject.transform.position);
                foreach (var n in new[] { "Wolf (100)", "mob 100", "zone to Far Fields", "m_gameCameraHolder", "Main Camera" })
                {
                    var go = GameObject.Find(n);
                    o.WriteLine(n + " " + (go == null ? "null" : go.transform.position + " layer " + go.layer + " tag " + go.tag));
                }
                o.WriteLine("main " + (Camera.main == null ? "null" : Camera.main.name + " " + Camera.main.transform.position + " fwd " + Camera.main.transform.forward));
                o.WriteLine(GameHost.Tap("mob 100"));
                GameHost.Frames(10);
                o.WriteLine("target " + CGame.ThePlayer.GetCharacterTarget());
                o.WriteLine(GameHost.Tap("mob 101"));
                GameHost.Frames(10);
                o.WriteLine("target " + CGame.ThePlayer.GetCharacterTarget());
                foreach (var e in EngineHost.Errors) o.WriteLine("ERR " + e.Message + e.StackTrace);
            }
        }
    }
}
