using System.Linq;
using Xunit;

namespace IV_EFLC.Tests
{
    public class WeaponSpawnTests
    {
        private static (string, string) Ini(string text) => ("IV.EFLC_WeaponSpawnPoints.ini", text);

        [Fact]
        public void ACollectedPickupComesBackOnlyAfterThePlayerHasBeen150Away()
        {
            string[] lines = Play.Game("player 0 0 0\nwait 50\ncollect\nwait 50\nplayer 0 149 0\nwait 50\nplayer 0 0 0\nwait 50\ncollect\n"
                + "player 0 150 0\nwait 50\nplayer 0 0 0\nwait 50\n",
                Ini("[P]\nWeapon=7\nX=0\nY=0\nZ=0\nAmmo=12\n"));

            Assert.Equal(new[] { "pickup 1 created: weapon 7 ammo 12 at (0, 0, 0)", "pickup 1 collected", "pickup 2 created: weapon 7 ammo 12 at (0, 0, 0)" },
                lines.Where(line => line.StartsWith("pickup")));
        }

        [Fact]
        public void ANonNumericWeaponIsReportedAndDroppedAndEachSectionStartsFromTheDefaults()
        {
            string[] lines = Play.Game("player 0 0 0\nwait 50\n", Ini("[A]\nWeapon=pistol\nAmmo=5\n[B]\nWeapon=10\nX=3.5\n"));

            Assert.Contains("text: Invalid weapon ID (must be numeric): pistol", lines);
            Assert.Equal(new[] { "pickup 1 created: weapon 10 ammo 30 at (3.5, 0, 0)" }, lines.Where(line => line.StartsWith("pickup")));
        }
    }
}
