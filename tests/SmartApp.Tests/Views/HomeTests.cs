using System.Linq;
using System.Threading.Tasks;
using Common;
using Model;
using MvvmCross;
using SmartApp.Core;
using SmartApp.Core.Services.Programs;
using SmartApp.Core.Services.Settings;
using SmartApp.ViewModel.InApp.Home;
using Xunit;

namespace SmartApp.Tests.Views
{
    public class HomeTests
    {
        [Fact]
        public async Task ADemoFromWelcomeShowsHomeWithBothSidesProgramsAndVolumes()
        {
            // The demo's devices by side; the sliders are compared with their volume levels.
            var devices = await Phone.StartDemo();

            Assert.True(Mvx.IoCProvider.Resolve<ISettingsService>().DemoMode);
            // The collapsed state shows expand_volume; "(tap)" marks it as tappable.
            var screen = await Phone.Shows("image expand_volume [expandCollapseButton] (tap)");
            // The leading spaces are the screen's indentation, so only list items at that depth
            // match.
            Assert.Contains("      - Everyday (selected)\n", screen);
            Assert.Contains("      - Noise\n", screen);
            Assert.Contains("      - Music\n", screen);
            Assert.Contains("      - Outdoor\n", screen);
            Assert.Contains("  \"Connected\"\n", screen);
            // In the demo every program is bilateral, so one item stands for both sides.
            Assert.All(HomeViewModel.Instance.ProgramSelector.ProgramItems, p => Assert.Equal(ProgramSide.Bilateral, p.Side));

            Phone.Do("tap expandCollapseButton");
            screen = await Phone.Shows("image collapse_volume [expandCollapseButton]");
            // The secondary slider belongs to the left side and the primary to the right.
            Assert.Contains($"slider [secondarySlider] {devices[Side.Left].VolumeLevel} (0..13)", screen);
            Assert.Contains("image left_side [secondarySideImage]", screen);
            Assert.Contains($"slider [primarySlider] {devices[Side.Right].VolumeLevel} (0..13)", screen);
            Assert.Contains("image right_side [primarySideImage]", screen);
        }

        [Fact]
        public async Task OnTheDemoHomeAPersonSelectsAProgramSetsAndMutesEachSideAndOpensTheMenu()
        {
            var devices = await Phone.StartDemo();
            var hearingSystem = (await Singleton.Get<IHearingModel>()).CurrentHearingSystem;

            await Phone.Shows("- Music\n");
            var music = Mvx.IoCProvider.Resolve<IProgramRepository>().GetById(HomeViewModel.Instance.ProgramSelector.ProgramItems.Single(i => i.Name == "Music").Id);
            Phone.Do("tap Music");
            await Phone.Shows("- Music (selected)");
            Assert.Equal(music.Id, HomeViewModel.Instance.ActiveProgram.Id);
            // ProgramNumber counts from 1 and SelectedProgramIndex from 0: program number 3 is
            // index 2.
            Assert.Equal(music.ProgramNumber - 1, (int)hearingSystem.HILeft.SelectedProgramIndex);
            Assert.Equal(music.ProgramNumber - 1, (int)hearingSystem.HIRight.SelectedProgramIndex);

            Phone.Do("tap expandCollapseButton");
            await Phone.Shows("[secondarySlider]");
            Phone.Do("slide primarySlider 4");
            Phone.Do("slide secondarySlider 11");
            await Phone.Shows("slider [secondarySlider] 11 (0..13)");
            await Phone.Shows("slider [primarySlider] 4 (0..13)");
            Assert.Equal(11, devices[Side.Left].VolumeLevel);
            Assert.Equal(4, devices[Side.Right].VolumeLevel);

            Phone.Do("tap secondaryMuteButton");
            var screen = await Phone.Shows("image volume_muted [secondaryMuteButton]");
            // Muting shows 0 on the muted side's slider only; the other side stays unmuted.
            Assert.Contains("slider [secondarySlider] 0 (0..13)", screen);
            Assert.Contains("image volume_unmuted [primaryMuteButton]", screen);
            Assert.True(hearingSystem.HILeft.MicrophoneVolume.Muted);
            Assert.False(hearingSystem.HIRight.MicrophoneVolume.Muted);

            Phone.Do("tap hamburger_menu_empty");
            screen = await Phone.Shows("flyout");
            // Cut at "flyout" so Home's program list, printed above it, cannot match the menu's
            // rows.
            var menu = screen.Substring(screen.IndexOf("flyout"));
            // the empty rows are the menu groups' headers: the separator lines (AppShell's GroupHeaderTemplate)
            Assert.Contains("    - \n    - Data log\n    - Find my sound processor\n    - Audible signals\n    - \n    - Online support\n    - About\n    - \n", menu);
        }
    }
}
