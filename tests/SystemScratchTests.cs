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

        static string Path(UnityEngine.Transform t) => t == null ? "" : Path(t.parent) + "/" + t.name + (t.gameObject.activeSelf ? "" : "(off)");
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
            o.WriteLine("mg path " + Path(host.Find<MenuGroup>().transform));
            o.WriteLine("dlg path " + Path(host.Find<CommonLib.View.Dialog>().transform) + " count " + UnityEngine.Object.FindObjectsByType<CommonLib.View.Dialog>(UnityEngine.FindObjectsInactive.Include, UnityEngine.FindObjectsSortMode.None).Length);
            o.WriteLine(host.Type("click Slot1/button", "wait 0.5"));
            o.WriteLine(string.Join(",", Directory.GetFiles(host.Root, "*", SearchOption.AllDirectories).Where(f => !f.Contains("Dynamic"))));
            o.WriteLine(host.Type("click Slot1/button", "wait 0.5"));
            o.WriteLine(host.Show());
            o.WriteLine(host.Type("call Dialog.OnTapYes", "wait 0.5"));
            o.WriteLine(host.Type("call UtageUguiSaveLoadCustom.OnTapBack", "wait 0.5"));
            p.SetParameter("manage_money", 12345);
            o.WriteLine(host.Type("call SlgMenu.OnTapMenu", "call MenuGroup.OnTapLoad", "wait 0.5", "click Slot1/button", "wait 0.5"));
            o.WriteLine(host.Show());
            o.WriteLine(host.Type("call Dialog.OnTapYes", "wait 2"));
            o.WriteLine(host.Show());
            o.WriteLine("money " + p.GetParameter("manage_money"));
            o.WriteLine(string.Join(",", Directory.GetFiles(host.Root, "*", SearchOption.AllDirectories)));
        }
    }
}
