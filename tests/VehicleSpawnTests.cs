using System.Linq;
using Xunit;

namespace IV_EFLC.Tests
{
    public class VehicleSpawnTests
    {
        private static (string, string) Ini(string text) => ("IV.EFLC_VehicleSpawnPoints.ini", text);

        [Fact]
        public void AVehicleIsCreatedAtItsSpawnPointWhenThePlayerIsNear()
        {
            string[] lines = Play.Game("player 100 150 10\nwait 50\n", Ini("[A]\nModel=admiral\nX=100.5\nY=200\nZ=10\nHeading=90\n"));

            Assert.Contains("vehicle 1 admiral created at (100.5, 200, 10)", lines);
        }

        [Fact]
        public void AnInvalidModelIsSkippedAndAVehicleGoesAt200()
        {
            string[] lines = Play.Game("player 0 50 0\nwait 50\nplayer 0 199 0\nwait 50\nplayer 0 200 0\nwait 50\nplayer 0 0 0\nwait 50\n",
                Ini("[Bad]\nModel=nonsense\n[A]\nModel=pcj\n"));

            Assert.Equal(new[] { "vehicle 1 pcj created at (0, 0, 0)", "vehicle 1 deleted", "vehicle 2 pcj created at (0, 0, 0)" },
                lines.Where(line => line.StartsWith("vehicle")));
        }
    }
}
