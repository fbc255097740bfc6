using UserScripts;
using UtageCustom;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void TitleOpensOnceTheBookIsLoadedWithTheTrialForcedOnAndTheGalleryDisabled()
        {
            var host = Game.Start();
            var title = host.Find<UtageUguiTitleCustom>();
            Assert.True(host.IsOpen<UtageUguiTitleCustom>());
            Assert.True(host.Param().GetParameterBoolean("system_trial"));
            Assert.False(title.buttonGallery.interactable);
            Assert.True(title.buttonStart.interactable);
        }
    }
}
