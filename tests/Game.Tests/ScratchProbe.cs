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
                var hero = run.EnterWorld();
                GameHost.Frames(10);
                int errs = EngineHost.Errors.Count;
                o.WriteLine(GameHost.Key("G"));
                GameHost.Frames(3);
                o.WriteLine("god " + GameObject.Find("GodModeCamera(Clone)") + " " + GameObject.Find("GodModeCamera"));
                foreach (var e in EngineHost.Errors.GetRange(errs, EngineHost.Errors.Count - errs)) o.WriteLine("ERR " + e.Message + e.StackTrace);
                GameHost.Key("G"); GameHost.Frames(3);
                Vector3 centre = CGame.GameHUD.m_compass.GetCenterPoint();
                o.WriteLine("centre " + centre + " width " + CGame.GameHUD.m_compass.m_imgCompass.width + " scale " + CController.m_uiScaling + " screen " + Screen.width + "x" + Screen.height);
                errs = EngineHost.Errors.Count;
                GameHost.Finger(centre.x, centre.y, 0f, 60f, 30);
                GameHost.Frames(10);
                o.WriteLine("pos " + CGame.ThePlayer.GetPos() + " server z " + hero.m_z);
                foreach (var e in EngineHost.Errors.GetRange(errs, EngineHost.Errors.Count - errs)) o.WriteLine("ERR " + e.Message + e.StackTrace);
            }
        }
    }
}
