using System.Linq;
using Xunit;

namespace IV_EFLC.Tests
{
    public class CameraTests
    {
        [Fact]
        public void AimingTheCameraHidesHudAndRadarAndClosesThePhoneUntilLetGo()
        {
            string[] lines = Play.Game("weapon Misc_Camera\nhold Aim\nwait 200\nrelease Aim\nwait 200\nhold Aim\nwait 200\nweapon 7\nwait 200\n");

            // Switching to another weapon while still aiming shows them again too.
            Assert.Equal(new[] { "call DISPLAY_HUD False", "call DISPLAY_RADAR False", "call DESTROY_MOBILE_PHONE", "call DISPLAY_HUD True", "call DISPLAY_RADAR True",
                "call DISPLAY_HUD False", "call DISPLAY_RADAR False", "call DISPLAY_HUD True", "call DISPLAY_RADAR True" }, lines.Where(line => line.StartsWith("call")));
        }

        [Fact]
        public void TheShutterSendsOneF12APressHoweverLongItIsHeld()
        {
            string[] lines = Play.Game("weapon Misc_Camera\nhold Aim\nhold Attack\nwait 500\nrelease Attack\nwait 200\nhold Attack\nwait 200\n"
                + "release Attack\nrelease Aim\nwait 200\npad 255 255\nwait 500\n");

            Assert.Equal(Enumerable.Repeat(new[] { "key 0x7B down", "key 0x7B up" }, 3).SelectMany(pair => pair), lines.Where(line => line.StartsWith("key")));
        }

        [Fact]
        public void TriggersCountAbove30AndOnlyWithTheCamera()
        {
            string[] lines = Play.Game("weapon 7\npad 255 255\nwait 200\nweapon Misc_Camera\npad 20 20\nwait 200\npad 255 0\nwait 200\n");

            Assert.Equal(new[] { "call DISPLAY_HUD True", "call DISPLAY_RADAR True", "call DISPLAY_HUD False", "call DISPLAY_RADAR False", "call DESTROY_MOBILE_PHONE" },
                lines.Where(line => line.StartsWith("call") || line.StartsWith("key")));
        }
    }
}
