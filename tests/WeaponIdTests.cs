using System.Linq;
using Xunit;

namespace IV_EFLC.Tests
{
    public class WeaponIdTests
    {
        private static (string, string) Ini(string text) => ("IV.EFLC_WeaponIDSpawner.ini", text);

        private static string Press(string key, int times = 1) => $"hold {key}\nwait {100 * times}\nrelease {key}\n";

        private static int[] Shown(string[] lines) => lines.Where(line => line.StartsWith("text: Weapon ID: ")).Select(line => int.Parse(line.Substring(17))).ToArray();

        [Fact]
        public void NumPadKeysStepTheWeaponIdOnceEvery100Ms()
        {
            string[] lines = Play.Game("wait 100\n" + Press("NumPad8", 3) + Press("NumPad2"));

            Assert.Equal(new[] { 2, 3, 4, 3 }, Shown(lines));
        }

        [Fact]
        public void TheIdWrapsAroundAndSkipsTheExcludedRanges()
        {
            string[] lines = Play.Game("wait 100\n" + Press("NumPad2") + Press("NumPad8", 42) + Press("NumPad2"));

            int[] expected = new[] { 120 }.Concat(Enumerable.Range(1, 36)).Concat(Enumerable.Range(41, 5)).Concat(new[] { 58, 45 }).ToArray();
            Assert.Equal(expected, Shown(lines));
        }

        [Fact]
        public void NumPad5GivesTheSelectedWeaponWithItsAmmo()
        {
            string[] lines = Play.Game("wait 100\n" + Press("NumPad8") + Press("NumPad5"), Ini("2=500\n"));

            Assert.Contains("call GIVE_WEAPON_TO_CHAR player 2 500 0", lines);
        }

        [Fact]
        public void CommentsAreDroppedAndNegativeAmmoReadsZero()
        {
            string[] lines = Play.Game("wait 100\n" + Press("NumPad8") + Press("NumPad5") + Press("NumPad8") + Press("NumPad5") + Press("NumPad8") + Press("NumPad5"),
                Ini("; 3=900\n2=500 ; two\n4=-5\n"));

            Assert.Equal(new[] { "call GIVE_WEAPON_TO_CHAR player 2 500 0", "call GIVE_WEAPON_TO_CHAR player 3 100 0", "call GIVE_WEAPON_TO_CHAR player 4 0 0" },
                lines.Where(line => line.StartsWith("call GIVE")));
        }
    }
}
