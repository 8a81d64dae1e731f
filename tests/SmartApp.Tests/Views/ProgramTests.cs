using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using SmartApp.Core;
using SmartApp.Core.Services.Connection;
using SmartApp.Core.Services.Programs;
using Xunit;

namespace SmartApp.Tests.Views
{
    public class ProgramTests
    {
        /// <summary>A fresh install in demo mode, on Home once both demo instruments are connected; then the equalizer from the bottom bar.</summary>
        private static async Task OpenEqualizer()
        {
            await Phone.StartDemo();
            Phone.Do("tap equalizerButton");
            await Phone.Shows("page EqualizerView");
        }

        /// <summary>Bass, middle and treble as both demo instruments hold them.</summary>
        private static (int, int, int) Levels()
        {
            var devices = Mvx.IoCProvider.Resolve<IConnectionService>().Devices;
            // Distinct().Single() fails unless both instruments hold the same three levels, so it
            // also proves both got the change.
            return new[] { devices[Side.Left], devices[Side.Right] }.Select(d => (d.BassLevel, d.MiddleLevel, d.TrebleLevel)).Distinct().Single();
        }

        [Fact]
        public async Task TheEqualizerSendsBassMiddleTrebleAndAPresetToBothInstrumentsResetUndoesThemAndContinueGoesToTheIconSelection()
        {
            await OpenEqualizer();
            var screen = await Phone.Shows("\"No adjustments\"");
            Assert.Contains("\"Everyday\"", screen);

            // Sliders run 0..120 with 60 as flat; each step of 10 is one level: 80 → 2, 50 → -1,
            // 30 → -3.
            Phone.Do("slide bassSlider 80");
            Phone.Do("slide middleSlider 50");
            Phone.Do("slide trebleSlider 30");
            screen = await Phone.Shows("\"Custom adjustments\"");
            Assert.Contains("slider [trebleSlider] 30 (0..120)", screen);
            Assert.Equal((2, -1, -3), Levels());

            Phone.Do("tap Office");
            screen = await Phone.Shows("- Office (selected)");
            // Office's bass -1 and middle 1 show as 50 and 70, by the same scale.
            Assert.Contains("slider [bassSlider] 50 (0..120)", screen);
            Assert.Contains("slider [middleSlider] 70 (0..120)", screen);
            Assert.Equal((-1, 1, 2), Levels());

            Phone.Do("tap Reset");
            screen = await Phone.Shows("\"No adjustments\"");
            // Reset returns every slider to 60, which is level 0, and disables itself.
            Assert.Contains("slider [bassSlider] 60 (0..120)", screen);
            Assert.Contains("button \"Reset\" (disabled)", screen);
            Assert.Equal((0, 0, 0), Levels());

            Phone.Do("tap Continue");
            screen = await Phone.Shows("page ProgramPlusIconSelectionView");
            Assert.Contains("\"Create favourite\"", screen);
        }

        [Fact]
        public async Task AFavouriteNamedWithAnIconOnTheIconSelectionIsListedOnHomeAndDeletedThereWithALongPress()
        {
            await OpenEqualizer();
            Phone.Do("tap Continue");
            await Phone.Shows("page ProgramPlusIconSelectionView");
            Phone.Do("type entry Concert hall");
            // A name alone is not enough: Done stays disabled until an icon is chosen.
            Assert.Contains("button \"Done\" (disabled)", await Phone.Shows("entry \"Concert hall\""));
            // The icon tapped here is the one asserted below as IconPathNormal, and the one
            // long-pressed for deletion.
            Phone.Do("tap listView 3");
            await Phone.Shows("button \"Done\"\n");
            Phone.Do("tap Done");

            var screen = await Phone.Shows("- Concert hall");
            Assert.Contains("page HomeView", screen);
            var programs = Mvx.IoCProvider.Resolve<IProgramRepository>();
            var created = programs.Programs.Single(p => p.Name == "Concert hall");
            Assert.True(created.IsUserDefined && created.IsActive);
            Assert.Equal("udp_icon_music_default", created.IconPathNormal);

            Phone.Do("hold udp_icon_music_default");
            await Phone.Shows("\"Delete favourite\"");
            Phone.Do("tap SfButton");
            screen = await Phone.Shows("page HomeView");
            Assert.DoesNotContain("Concert hall", screen);
            Assert.DoesNotContain("Delete favourite", screen);
            // Deleted from the repository, not only hidden from Home.
            Assert.Null(programs.GetById(created.Id));
        }
    }
}
