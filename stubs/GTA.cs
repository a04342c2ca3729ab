// Stand-in for the game and its .NET script hook: not the game, only a small in-memory world with
// the members that the six parts call, so that their code can run. It prints what a player would see
// change, one line each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace GTA
{
    public enum GameKey { Aim, Attack }
    public enum Weapon { Misc_Camera = 36 }
    public enum VehicleSeat { Driver }
    public enum DoorLock { NotLocked }

    public class KeyEventArgs : EventArgs
    {
        public Keys Key { get; }
        public KeyEventArgs(Keys key) { Key = key; }
    }

    public abstract class Script
    {
        internal static readonly List<Script> Running = new List<Script>();
        private int lastTickTime;

        public event EventHandler Tick;
        public event EventHandler<KeyEventArgs> KeyDown;
        public int Interval { get; set; }
        public Player Player => Player.Local;

        internal void Frame()
        {
            if (Game.GameTime - lastTickTime < Interval) return;
            lastTickTime = Game.GameTime;
            Tick?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseKeyDown(Keys key) => KeyDown?.Invoke(this, new KeyEventArgs(key));
    }

    public class Player
    {
        internal static readonly Player Local = new Player();
        public Ped Character { get; } = new Ped();
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public float Length() => (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        public float DistanceTo(Vector3 other) => (this - other).Length();
        public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.X / f, a.Y / f, a.Z / f);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
    }

    public struct Model
    {
        // The vehicles this world knows; any other name or hash is an invalid model.
        private static readonly Dictionary<int, string> Vehicles = new[] {
            "admiral", "sultan", "pcj", "faggio", "stretch", "mule", "stockade", "subway_hi", "subway_lo"
        }.ToDictionary(name => new Model(name).Hash);

        public int Hash { get; }

        public Model(uint hash) { Hash = (int)hash; }

        /// <summary>
        /// The game's hash of a name: Jenkins' one-at-a-time hash of the lower-cased name.
        /// </summary>
        public Model(string name)
        {
            uint hash = 0;
            foreach (char c in name.ToLowerInvariant())
            {
                hash += c;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            Hash = (int)hash;
        }

        public bool isValid => Vehicles.ContainsKey(Hash);
        public bool isVehicle => Vehicles.ContainsKey(Hash);
        public override string ToString() => Vehicles.TryGetValue(Hash, out string name) ? name : ((uint)Hash).ToString();
    }

    public class WeaponCollection
    {
        public Weapon Current { get; internal set; }
    }

    public class PedTasks
    {
        private readonly Ped ped;
        internal PedTasks(Ped ped) { this.ped = ped; }
        public void StandStill(int duration) => Console.WriteLine($"{ped}: stand still for {duration} ms");
        public void ClearAll() => Console.WriteLine($"{ped}: tasks cleared");
    }

    public class Ped
    {
        internal Vector3 position;
        internal Vehicle vehicle;

        public Ped() { Task = new PedTasks(this); }

        public WeaponCollection Weapons { get; } = new WeaponCollection();
        public PedTasks Task { get; }
        public Vector3 Position => vehicle != null ? vehicle.Position : position;
        public Vehicle CurrentVehicle => vehicle;
        public bool isInVehicle() => vehicle != null;
        public bool Exists() => vehicle == null || vehicle.Exists();

        internal void Seat(Vehicle seat)
        {
            if (vehicle != null) vehicle.driver = null;
            vehicle = seat;
            if (seat != null) seat.driver = this;
        }

        public override string ToString() => this == Player.Local.Character ? "player" : $"driver of {vehicle}";
    }

    public class Vehicle
    {
        private readonly int id;
        private bool frozen, deleted;
        internal Ped driver;

        internal Vehicle(Model model, Vector3 position)
        {
            id = World.NextId();
            Model = model;
            Position = position;
            World.Vehicles.Add(this);
            Console.WriteLine($"{this} {model} created at {position}");
        }

        public Model Model { get; }
        public Vector3 Position { get; internal set; }
        public float Speed { get; internal set; }
        public DoorLock DoorLock { get; set; }
        public bool PreviouslyOwnedByPlayer { get; set; }

        /// <summary>
        /// In degrees: 0 faces +Y and 90 faces -X.
        /// </summary>
        public float Heading { get; set; }

        public Vector3 Direction => new Vector3(-(float)Math.Sin(Heading * Math.PI / 180), (float)Math.Cos(Heading * Math.PI / 180), 0);

        public bool FreezePosition
        {
            get => frozen;
            set
            {
                if (frozen != value) Console.WriteLine($"{this} {(value ? "frozen" : "unfrozen")}");
                frozen = value;
            }
        }

        public Ped GetPedOnSeat(VehicleSeat seat) => driver;
        public bool Exists() => !deleted;

        public void Delete()
        {
            deleted = true;
            World.Vehicles.Remove(this);
            Console.WriteLine($"{this} deleted");
        }

        public override string ToString() => $"vehicle {id}";
    }

    public class Pickup
    {
        private readonly int id;
        internal bool collected;

        private Pickup(Vector3 position) { id = World.NextId(); Position = position; }

        public Vector3 Position { get; }
        public bool Exists() => !collected;

        public static Pickup CreateWeaponPickup(Vector3 position, Weapon weapon, int ammo, Vector3 rotation)
        {
            Pickup pickup = new Pickup(position);
            World.Pickups.Add(pickup);
            Console.WriteLine($"{pickup} created: weapon {(int)weapon} ammo {ammo} at {position}");
            return pickup;
        }

        public override string ToString() => $"pickup {id}";
    }

    public static class World
    {
        internal static readonly List<Vehicle> Vehicles = new List<Vehicle>();
        internal static readonly List<Pickup> Pickups = new List<Pickup>();
        private static int lastId;

        internal static int NextId() => ++lastId;

        public static Vehicle[] GetVehicles(Vector3 position, float radius) => Vehicles.Where(v => v.Position.DistanceTo(position) <= radius).ToArray();
        public static Vehicle[] GetAllVehicles(Model model) => Vehicles.Where(v => v.Model.Hash == model.Hash).ToArray();
        public static Vehicle CreateVehicle(Model model, Vector3 position) => model.isVehicle ? new Vehicle(model, position) : null;
    }

    public static class Game
    {
        internal static readonly HashSet<object> Held = new HashSet<object>();
        private static string shown;

        /// <summary>
        /// Milliseconds the game has run: it runs only while the hook waits, a frame at a time.
        /// </summary>
        public static int GameTime { get; internal set; }
        public static bool isGameKeyPressed(GameKey key) => Held.Contains(key);
        public static bool isKeyPressed(Keys key) => Held.Contains(key);

        public static void DisplayText(string text, int duration = 2000)
        {
            if (text != shown) Console.WriteLine("text: " + text);
            shown = text;
        }
    }
}

namespace GTA.Native
{
    public static class Function
    {
        private static readonly Dictionary<string, string> lastCalls = new Dictionary<string, string>();

        public static void Call(string name, params object[] arguments)
        {
            string line = string.Join(" ", new object[] { "call", name }.Concat(arguments));
            // A call with one argument is keyed by its name alone, so a value that flips back shows.
            string key = arguments.Length > 1 ? name + " " + arguments[0] : name;
            if (lastCalls.TryGetValue(key, out string last) && last == line) return;
            lastCalls[key] = line;
            Console.WriteLine(line);
        }
    }
}
