/*
 * Spawns vehicles at fixed points read from an INI file when the player comes near, and deletes
 * them once the player is far from them. The constructor parses the file once into spawnEntries,
 * then each tick walks every entry. A spawned vehicle is tracked in activeVehicles under the spawn
 * point's position, not its own. That key is how a point knows it already has a vehicle, so a
 * point does not spawn again while its vehicle stays tracked, even if the vehicle was driven
 * elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GTA;
using GTA.Native;

namespace IV_EFLC
{
    public class VehicleSpawnPoints : Script
    {
        private const string IniPath = "scripts/IV.EFLC_VehicleSpawnPoints.ini";
        /// <summary>
        /// Filled once at construction; stays empty if the INI file is missing, so OnTick then does
        /// nothing.
        /// </summary>
        private readonly List<SpawnEntry> spawnEntries = new List<SpawnEntry>();
        /// <summary>
        /// Each record pairs a live vehicle with the spawn point it came from; OnTick matches
        /// records to points through that stored position.
        /// </summary>
        private readonly List<SpawnedVehicleEntry> activeVehicles = new List<SpawnedVehicleEntry>();

        /// <summary>
        /// Being a readonly false field, the status and debug messages are never shown unless it is
        /// changed here.
        /// </summary>
        private readonly bool ShowDisplayText = false;

        public VehicleSpawnPoints()
        {
            // Loading runs before the Tick handler is attached, so the first tick already sees the
            // full list.
            LoadSpawnList();
            Tick += OnTick;
        }

        private void OnTick(object sender, EventArgs e)
        {
            foreach (SpawnEntry entry in spawnEntries)
            {
                float distToPlayer = Player.Character.Position.DistanceTo(entry.Position);
                // Compares stored spawn positions, not where the vehicle is now, so a vehicle
                // driven off still blocks a respawn at its point.
                SpawnedVehicleEntry nearbyVehicle = activeVehicles.Find(v => v.Position.DistanceTo(entry.Position) < 5f);

                // Spawn if player is within 200m of spawn point and there's no existing vehicle nearby
                if (distToPlayer < 200f && nearbyVehicle == null)
                {
                    // Example: the player is 150 m from a point with no tracked vehicle, so one
                    // spawns; at 250 m nothing happens.
                    Vehicle spawnedVehicle = SpawnVehicleAtLocation(entry.Position, entry.Heading, entry.Model);
                    if (spawnedVehicle != null)
                    {
                        activeVehicles.Add(new SpawnedVehicleEntry(entry.Position, spawnedVehicle));
                    }
                }

                // Despawn if player moves 200m away from the spawned vehicle
                if (nearbyVehicle != null)
                {
                    // Despawning uses the vehicle's current position. On the tick a vehicle
                    // spawns, nearbyVehicle is still null, so it cannot be removed that same tick.
                    float dist = Player.Character.Position.DistanceTo(nearbyVehicle.Vehicle.Position);
                    if (dist >= 200f)
                    {
                        if (nearbyVehicle.Vehicle.Exists()) nearbyVehicle.Vehicle.Delete();
                        // Dropping the record frees the spawn point, so it spawns again once the
                        // player is within 200 m.
                        activeVehicles.Remove(nearbyVehicle);
                    }
                }
            }
        }

        private void LoadSpawnList()
        {
            if (!File.Exists(IniPath))
            {
                Game.DisplayText("IV.EFLC_VehicleSpawnPoints.ini not found.",4000);
                return;
            }

            spawnEntries.Clear();
            string[] lines = File.ReadAllLines(IniPath);

            string currentModel = "";
            float x = 0, y = 0, z = 0, heading = 0;

            foreach (string lineRaw in lines)
            {
                string line = lineRaw.Trim();
                if (string.IsNullOrEmpty(line) || line.StartsWith(";")) { continue; }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // A section header closes the previous section; an entry is kept only if it
                    // had a Model line. Any fields before the first header become an entry too.
                    if (!string.IsNullOrEmpty(currentModel)) spawnEntries.Add(new SpawnEntry(currentModel, new Vector3(x, y, z), heading));
                    // Fields reset per section, so an X, Y, Z or Heading a section leaves out
                    // becomes 0 rather than carrying over.
                    currentModel = ""; x = y = z = heading = 0;
                }
                else if (line.StartsWith("Model=", StringComparison.OrdinalIgnoreCase)) currentModel = line.Substring(6).Trim();
                else if (line.StartsWith("X=", StringComparison.OrdinalIgnoreCase)) float.TryParse(line.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out x);
                else if (line.StartsWith("Y=", StringComparison.OrdinalIgnoreCase)) float.TryParse(line.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out y);
                else if (line.StartsWith("Z=", StringComparison.OrdinalIgnoreCase)) float.TryParse(line.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out z);
                else if (line.StartsWith("Heading=", StringComparison.OrdinalIgnoreCase)) float.TryParse(line.Substring(8), NumberStyles.Float, CultureInfo.InvariantCulture, out heading);
            }

            // The last section has no header after it, so it is flushed here.
            if (!string.IsNullOrEmpty(currentModel)) spawnEntries.Add(new SpawnEntry(currentModel, new Vector3(x, y, z), heading));

            if (ShowDisplayText)
            {
                Game.DisplayText($"Loaded {spawnEntries.Count} vehicle(s).",4000);
            }
               
        }

        private Vehicle SpawnVehicleAtLocation(Vector3 position, float heading, string modelName)
        {
            Model model = new Model(modelName);
            // An unknown or non-vehicle model yields null, and OnTick then tries that point again
            // on every tick.
            if (!model.isValid || !model.isVehicle)
            {
                if (ShowDisplayText)
                {
                    Game.DisplayText("Invalid model: " + modelName, 3000);
                }               
                return null;
            }

            var vehicle = World.CreateVehicle(model, position);
            if (vehicle != null)
            {
                vehicle.DoorLock = DoorLock.NotLocked;
                vehicle.PreviouslyOwnedByPlayer = false;
                // The heading is applied after creation, since only a position is passed to
                // CreateVehicle.
                vehicle.Heading = heading;
                if (ShowDisplayText)
                {
                    Game.DisplayText("Spawned: " + modelName, 2000);
                }                
            }
            return vehicle;
        }

        // Helper Classes
        private class SpawnEntry
        {
            public string Model { get; }
            public Vector3 Position { get; }
            public float Heading { get; }
            public SpawnEntry(string model, Vector3 position, float heading)
            {
                Model = model; Position = position; Heading = heading;
            }
        }

        private class SpawnedVehicleEntry
        {
            /// <summary>
            /// This is the spawn point's position, used as the lookup key, not a copy of where the
            /// vehicle is.
            /// </summary>
            public Vector3 Position { get; }
            public Vehicle Vehicle { get; }
            public SpawnedVehicleEntry(Vector3 pos, Vehicle veh)
            {
                Position = pos; Vehicle = veh;
            }
        }
    }
}
