using System.Linq;
using Xunit;

namespace IV_EFLC.Tests
{
    public class OvertakeTests
    {
        private const string Stand = "drive admiral 0 0 0 0 0\n";

        private static (string, string) Ini(string text) => ("IV.EFLC_OvertakeFIX.ini", text);

        private static string[] Drivers(string[] lines) => lines.Where(line => line.StartsWith("driver") || line.EndsWith("frozen")).ToArray();

        [Fact]
        public void TheCarBehindIsHeldWhileThePlayerStandsThenReleased()
        {
            string[] lines = Play.Game(Stand + "car admiral 0 -8 0 0\nwait 500\n", Ini("STOP_DURATION=300"));

            Assert.Equal(new[] { "driver of vehicle 2: stand still for 300 ms", "driver of vehicle 2: tasks cleared" }, Drivers(lines));
        }

        [Fact]
        public void MovingReleasesTheHeldTruckOnTheNextTickThoughAnotherIsBehind()
        {
            string[] lines = Play.Game(Stand + "car mule 0 -6 0 0\ncar admiral 0 -8.5 0 0\nwait 100\nspeed 5\nwait 20\n", Ini("STOP_DURATION=10000"));

            Assert.Equal(new[] { "driver of vehicle 2: stand still for 10000 ms", "vehicle 2 frozen", "driver of vehicle 2: tasks cleared", "vehicle 2 unfrozen" },
                Drivers(lines));
        }

        [Fact]
        public void ATruckIsHeldFromFurtherAwayAndFrozenUntilReleasedThoughThePlayerGetsOut()
        {
            string[] lines = Play.Game(Stand + "car mule 0 -10.5 0 0\nwait 100\nplayer 0 0 0\nwait 400\n", Ini("STOP_DURATION=300"));

            Assert.Equal(new[] { "driver of vehicle 2: stand still for 300 ms", "vehicle 2 frozen", "driver of vehicle 2: tasks cleared", "vehicle 2 unfrozen" },
                Drivers(lines));
        }

        [Fact]
        public void VehiclesBesideOnAnotherLevelOrBeyondTheirGapAreNotHeld()
        {
            string[] lines = Play.Game(Stand + "car admiral 4 0 0 0\ncar admiral 0 -8 15 0\ncar admiral 0 -9.5 0 0\ncar pcj 0 -7.5 0 0\nwait 200\n",
                Ini("STOP_DURATION=300"));

            Assert.Empty(Drivers(lines));
        }

        [Fact]
        public void TheDatLineOfThePlayersVehicleSetsTheGaps()
        {
            string[] lines = Play.Game(Stand + "car admiral 0 -8 0 0\nwait 100\ncar admiral 0 -4.5 0 0\nwait 100\n",
                Ini("STOP_DURATION=10000"), ("IV.EFLC_OvertakeFIX.dat", "1264341792=-0.95,7,5,10.5,11,10\n"));

            Assert.Equal(new[] { "driver of vehicle 3: stand still for 10000 ms" }, Drivers(lines));
        }

        [Fact]
        public void TheLogKeyTogglesTheDebugText()
        {
            string[] lines = Play.Game("hold L\n" + Stand + "car admiral 0 -8 0 0\nwait 400\nrelease L\nhold L\n", Ini("LOG_KEY=L\nSTOP_DURATION=250"));

            Assert.Contains("text: DisplayText Enabled", lines);
            Assert.Contains("driver of vehicle 2: stand still for 250 ms", lines);
            Assert.Contains(lines, line => line.StartsWith("text: Stopped time: "));
            Assert.Contains("text: Unfreezing Vehicle: 1264341792", lines);
            Assert.Equal("text: DisplayText Disabled", lines.Last());
        }

        [Fact]
        public void BadNumbersInTheSettingsAreReported()
        {
            string[] lines = Play.Game(Stand + "car admiral 0 -8 0 0\nwait 100\n",
                Ini("STOP_DURATION=soon"), ("IV.EFLC_OvertakeFIX.dat", "1264341792=-0.95,7\n"));

            Assert.Contains("text: Invalid value for variable in .ini file!", lines);
            Assert.Contains("text: Invalid format for 1264341792 in .dat file!", lines);
            // A bad number reads 0, and a short .dat line falls back to the default gaps.
            Assert.Contains("driver of vehicle 2: stand still for 0 ms", lines);
        }
    }
}
