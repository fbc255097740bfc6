using System.IO;
using Host;
using UserScripts;
using Utage;
using UtageCustom;
using Xunit;

namespace Tests
{
    // System screens from the host's start: save/load, config, gallery, backlog, menu, manual, dialogs, game end.
    public class SystemTests
    {
        // New game after the prologue was read: the skip question, Yes → SLG main.
        static GameHost StartAtSlgMain()
        {
            var host = Game.Start();
            host.Param().SetParameter("ReadScenario[M2].SystemReadFlg", true);
            host.Type("call UtageUguiTitleCustom.OnTapStart", "wait 0.5", "call Dialog.OnTapYes", "wait 1");
            return host;
        }

        static CommonLib.View.Dialog Dialog(GameHost host) => host.Find<UtageUguiMainGameCustom>().dialog;

        [Fact]
        public void SaveAsksBeforeOverwritingAndLoadRestoresTheParamsAndReopensSlgMain()
        {
            var host = StartAtSlgMain();
            var p = host.Param();
            p.SetParameter("manage_money", 111);
            host.Type("call SlgMenu.OnTapMenu", "call MenuGroup.OnTapSave", "wait 0.3", "click Slot1/button");
            string file = Path.Combine(host.Root, "SaveData", "save_01.json");
            Assert.True(File.Exists(file));

            p.SetParameter("manage_money", 222);
            host.Type("click Slot1/button");
            Assert.Contains("上書きしますか？", host.Show());
            host.Type("call Dialog.OnTapNo", "wait 0.5");
            Assert.Contains("111", File.ReadAllText(file));
            host.Type("click Slot1/button", "call Dialog.OnTapYes", "wait 0.5");
            Assert.Contains("222", File.ReadAllText(file));
            host.Type("key Escape", "wait 0.5");
            Assert.False(host.IsOpen<UtageUguiSaveLoadCustom>());
            Assert.True(host.IsOpen<SlgMain>());

            p.SetParameter("manage_money", 999);
            host.Type("call SlgMenu.OnTapMenu", "call MenuGroup.OnTapLoad", "wait 0.3", "click Slot1/button");
            Assert.Contains("ロードしますか？", host.Show());
            host.Type("call Dialog.OnTapYes", "wait 2");
            Assert.Equal(222, p.GetParameterInt("manage_money"));
            Assert.False(host.IsOpen<UtageUguiSaveLoadCustom>());
            Assert.True(host.IsOpen<SlgMain>());
            Assert.True(host.Find<Slg>().bg.gameObject.activeInHierarchy);
        }

        [Fact]
        public void LoadingAnEmptySlotDoesNothing()
        {
            var host = StartAtSlgMain();
            host.Type("call SlgMenu.OnTapMenu", "call MenuGroup.OnTapLoad", "wait 0.3", "click Slot2/button", "wait 0.5");
            Assert.False(host.IsOpen<CommonLib.View.Dialog>());
            Assert.True(host.IsOpen<UtageUguiSaveLoadCustom>());
            host.Type("call UtageUguiSaveLoadCustom.OnTapBack");
            Assert.False(host.IsOpen<UtageUguiSaveLoadCustom>());
        }

        [Fact]
        public void ConfigKeepsItsSettingsAndResetsThemAfterConfirming()
        {
            var host = Game.Start();
            var engine = host.Find<AdvEngine>();
            var config = host.Find<UtageUguiConfigCustom>();
            host.Type("call UtageUguiTitleCustom.OnTapConfig", "wait 0.3");
            Assert.True(host.IsOpen<UtageUguiConfigCustom>());
            Slider(config, "sliderBgmVolume").value = 0.25f;
            Slider(config, "sliderSeVolume").value = 0.5f;
            host.Type("call UtageUguiConfigCustom.set_IsFinishCount False");
            Assert.Equal(0.25f, engine.Config.BgmVolume);
            Assert.Equal(0.5f, engine.Config.SeVolume);
            Assert.False(host.Param().GetParameterBoolean("system_finish_count"));

            host.Type("call UtageUguiConfigCustom.OnTapInitDefaultAll");
            Assert.Contains("設定を初期化しますか？", host.Show());
            host.Type("call Dialog.OnTapYes", "wait 0.5");
            Assert.Equal(1f, engine.Config.BgmVolume);
            Assert.True(host.Param().GetParameterBoolean("system_finish_count"));
            Assert.Equal(1f, Slider(config, "sliderBgmVolume").value);

            Slider(config, "sliderBgmVolume").value = 0.75f;
            host.Type("key Escape", "quit");
            Assert.False(host.IsOpen<UtageUguiConfigCustom>());
            Assert.True(host.IsOpen<UtageUguiTitleCustom>());
            Assert.Contains("0.75", File.ReadAllText(Path.Combine(host.Root, "SaveData", "system.json")));
        }

        static UnityEngine.UI.Slider Slider(UtageUguiConfig config, string field)
        {
            return (UnityEngine.UI.Slider)typeof(UtageUguiConfig).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(config);
        }
    }
}
