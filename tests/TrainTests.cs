using System.Linq;
using Xunit;

namespace IV_EFLC.Tests
{
    public class TrainTests
    {
        private static string[] Collisions(string[] lines) => lines.Where(line => line.StartsWith("call SET_CAR_COLLISION")).ToArray();

        [Fact]
        public void TrainsCollideOnlyWithin12OfThePlayer()
        {
            string[] lines = Play.Game("car subway_hi 0 10 0 0\ncar subway_lo 0 30 0 0\nplayer 0 -2 0\nwait 50\nplayer 0 25 0\nwait 50\n");

            Assert.Equal(new[] {
                "call SET_CAR_COLLISION vehicle 1 True", "call SET_CAR_COLLISION vehicle 2 False",
                "call SET_CAR_COLLISION vehicle 1 False", "call SET_CAR_COLLISION vehicle 2 True" }, Collisions(lines));
        }

        [Fact]
        public void InAVehicleItsDistanceCountsAndLeavingItGivesCollisionBackForOneTick()
        {
            string[] lines = Play.Game("car subway_hi 0 10 0 0\ndrive admiral 0 -10 0 0 5\nwait 50\nplayer 0 100 0\nwait 50\ndrive admiral 0 0 0 0 5\nwait 50\n");

            Assert.Equal(new[] {
                "call SET_CAR_COLLISION vehicle 1 False", "call SET_CAR_COLLISION vehicle 1 True",
                "call SET_CAR_COLLISION vehicle 1 False", "call SET_CAR_COLLISION vehicle 1 True" }, Collisions(lines));
        }
    }
}
