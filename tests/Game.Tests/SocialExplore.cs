extern alias server;
using System;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class SocialExplore
    {
        readonly ITestOutputHelper m_out;
        public SocialExplore(ITestOutputHelper o) { m_out = o; }
        string Flags()
        {
            object game = Type.GetType("CGame, Game").GetProperty("Instance", BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic)?.GetValue(null)
                ?? Type.GetType("CGame, Game").GetField("Instance", BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic)?.GetValue(null);
            var list = (System.Collections.IEnumerable)game.GetType().GetMethod("GetGlobalSocialList", BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public).Invoke(game, null);
            string s = "";
            foreach (object o in list) s += o.GetType().GetField("m_name").GetValue(o) + ":" + o.GetType().GetField("m_flags", BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public).GetValue(o) + ":" + o.GetType().GetField("m_online", BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public)?.GetValue(o) + " ";
            return s;
        }
        [Fact]
        public void Explore()
        {
            using (var run = new GameRun())
            {
                var me = run.EnterWorld();
                run.OpenSocialList("btnArea", "Area");
                m_out.WriteLine(Flags());
                run.ClickRow(SocialSteps.CompanionRow);
                run.Click("btnBlock");
                run.Answer("Block Cadoc? You will no longer hear from them.", true);
                for (int i = 0; i < 12; i++) { run.Until(() => false, 0.5); m_out.WriteLine(Flags() + " empty=" + (GameHost.Find("SocialPage/lblEmpty") != null) + " row=" + (GameHost.Find("SocialPage/pnlScrolling/tmpSocialItem(Clone)") != null)); }
            }
        }
    }
}
