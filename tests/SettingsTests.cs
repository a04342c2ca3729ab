using Xunit;

namespace IV_EFLC.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void WithoutSettingsFilesEachPartSaysSoAndUsesItsDefaults()
        {
            string[] lines = Play.Game("wait 100\nhold NumPad5\nwait 100\nrelease NumPad5\ndrive admiral 0 0 0 0 0\ncar admiral 0 -8 0 0\nwait 50\n");

            Assert.Contains("text: IV.EFLC_OvertakeFIX.ini file not found! Using default settings!", lines);
            Assert.Contains("text: IV.EFLC_OvertakeFIX.dat not found! Using default settings!", lines);
            Assert.Contains("text: IV.EFLC_VehicleSpawnPoints.ini not found.", lines);
            Assert.Contains("text: IV.EFLC_WeaponSpawnPoints.ini not found.", lines);
            Assert.Contains("text: IV.EFLC_WeaponIDSpawner.ini not found (using default ammo)!", lines);
            Assert.Contains("call GIVE_WEAPON_TO_CHAR player 1 100 0", lines);
            Assert.Contains("driver of vehicle 2: stand still for 18000 ms", lines);
        }
    }
}
