using System.IO;
using System.Linq;
using UserScripts;
using UtageCustom;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class SystemScratchTests
    {
        readonly ITestOutputHelper o;
        public SystemScratchTests(ITestOutputHelper o) { this.o = o; }

        [Fact]
        public void Scratch()
        {
            var host = Game.Start();
            var p = host.Param();
            p.SetParameter("ReadScenario[M2].SystemReadFlg", true);
            o.WriteLine(host.Type("call UtageUguiTitleCustom.OnTapStart", "wait 0.5"));
            o.WriteLine("flag " + p.GetParameter("ReadScenario[M2].SystemReadFlg"));
            o.WriteLine(host.Show());
            o.WriteLine(host.Type("call Dialog.OnTapYes", "wait 1"));
            o.WriteLine(host.Show());
            o.WriteLine(host.Type("call SlgMenu.OnTapMenu", "wait 0.5"));
            o.WriteLine("menugroup " + host.IsOpen<MenuGroup>());
            o.WriteLine(host.Type("call MenuGroup.OnTapSave", "wait 0.5"));
            o.WriteLine(host.Show());
            o.WriteLine(host.Type("click Slot1", "wait 0.5"));
            o.WriteLine(host.Show());
            o.WriteLine(string.Join(",", Directory.GetFiles(host.Root, "*", SearchOption.AllDirectories)));
        }
    }
}
