// Stand-in for the game's .NET script hook: not the hook, only its part that loads the scripts and
// runs them, with the player's actions read as typed commands on standard input, one a line.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace GTA
{
    internal static class Hook
    {
        // Milliseconds of game and real time that one frame lasts.
        private const int Frame = 10;

        // The pad of the XInput stand-in that the camera part reads, beside it in scripts/.
        [DllImport("scripts/libxinput1_3.so")]
        private static extern void SetPadTriggers(byte left, byte right);

        private static void Main()
        {
            foreach (string file in Directory.GetFiles("scripts", "*.net.dll").OrderBy(f => f))
                foreach (Type type in Assembly.LoadFrom(file).GetTypes().Where(t => t.IsSubclassOf(typeof(Script)) && !t.IsAbstract))
                    Script.Running.Add((Script)Activator.CreateInstance(type));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (words.Length > 0) Command(words);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"bad command: {line} ({e.GetBaseException().Message})");
                }
            }
        }

        private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        private static Vector3 Position(string[] words, int at) => new Vector3(Number(words[at]), Number(words[at + 1]), Number(words[at + 2]));

        private static object Key(string name) => Enum.TryParse(name, out GameKey key) ? key : (object)(Keys)Enum.Parse(typeof(Keys), name);

        private static Vehicle NewVehicle(string[] words)
        {
            Vehicle vehicle = World.CreateVehicle(new Model(words[1]), Position(words, 2)) ?? throw new ArgumentException("unknown model " + words[1]);
            vehicle.Heading = Number(words[5]);
            return vehicle;
        }

        private static void Command(string[] words)
        {
            Ped player = Player.Local.Character;
            switch (words[0])
            {
                case "player":
                    player.Seat(null);
                    player.position = Position(words, 1);
                    break;
                case "drive":
                    Vehicle vehicle = NewVehicle(words);
                    vehicle.Speed = Number(words[6]);
                    player.Seat(vehicle);
                    break;
                case "speed":
                    player.CurrentVehicle.Speed = Number(words[1]);
                    break;
                case "car":
                    new Ped().Seat(NewVehicle(words));
                    break;
                case "weapon":
                    player.Weapons.Current = (Weapon)Enum.Parse(typeof(Weapon), words[1]);
                    break;
                case "hold":
                    object key = Key(words[1]);
                    if (Game.Held.Add(key) && key is Keys pressed)
                        Script.Running.ForEach(script => script.RaiseKeyDown(pressed));
                    break;
                case "release":
                    Game.Held.Remove(Key(words[1]));
                    break;
                case "pad":
                    SetPadTriggers(byte.Parse(words[1]), byte.Parse(words[2]));
                    break;
                case "collect":
                    foreach (Pickup pickup in World.Pickups.Where(p => p.Exists() && p.Position.DistanceTo(player.Position) <= 2f))
                    {
                        pickup.collected = true;
                        Console.WriteLine($"{pickup} collected");
                    }
                    break;
                case "wait":
                    for (int frames = int.Parse(words[1]) / Frame; frames > 0; frames--)
                    {
                        Game.GameTime += Frame;
                        foreach (Script script in Script.Running)
                        {
                            try { script.Frame(); }
                            catch (Exception e) { Console.WriteLine($"{script.GetType().Name}: {e.Message}"); }
                        }
                        Thread.Sleep(Frame);
                    }
                    break;
                default:
                    throw new ArgumentException("unknown command");
            }
        }
    }
}
