/*
 * Reads weapon pickup definitions from an INI file once, at construction, then on every game tick
 * spawns a weapon pickup for each definition that is within 150 units of the player. LoadSpawnList
 * parses the file section by section and hands each finished section to TryAddSpawnEntry, which
 * fills spawnEntries. OnTick reads spawnEntries and keeps two shared collections: activePickups
 * for pickups it created, and collectedPositions for spawn points whose pickup has disappeared. A
 * collected spawn point stays blocked until the player is at least 150 units away from it, and
 * after that it can spawn again.
 */
using GTA;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace IV_EFLC
{
    public class WeaponSpawnPoints : Script
    {
        private const string IniPath = "scripts/IV.EFLC_WeaponSpawnPoints.ini";

        /// <summary>
        /// Only controls the message that reports how many entries loaded; error messages are shown
        /// either way.
        /// </summary>
        private bool ShowDisplayText = false;

        private List<SpawnEntry> spawnEntries = new List<SpawnEntry>();
        private List<ActivePickup> activePickups = new List<ActivePickup>();
        /// <summary>
        /// Keys are the spawn entry's Position, copied into ActivePickup.SpawnPosition, so OnTick
        /// can look up an entry by its own position.
        /// </summary>
        private HashSet<Vector3> collectedPositions = new HashSet<Vector3>();

        public WeaponSpawnPoints()
        {
            // Loading runs before the Tick subscription, so the first tick already sees the
            // entries.
            LoadSpawnList();
            this.Tick += OnTick;
        }

        private void LoadSpawnList()
        {
            if (!File.Exists(IniPath))
            {
                Game.DisplayText("IV.EFLC_WeaponSpawnPoints.ini not found.", 5000);
                return;
            }

            // Clearing first means a second call rebuilds the list instead of adding duplicates.
            spawnEntries.Clear();
            string[] lines = File.ReadAllLines(IniPath);
            string currentWeapon = "";
            float x = 0, y = 0, z = 0;
            // These defaults apply to any section that leaves a key out, for example RotX -90 and
            // Ammo 30.
            float rotX = -90, rotY = 0, rotZ = 0;
            int ammo = 30;

            foreach (string line in lines)
            {
                string trimmed = line.Trim();

                if (string.IsNullOrEmpty(trimmed) || trimmed.StartsWith(";"))
                    continue;

                // A header line stores the section read so far. For example, "Weapon=3" and "X=1"
                // followed by "[B]" add weapon 3 at (1,0,0) with the defaults for every other
                // value.
                if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                {
                    if (!string.IsNullOrEmpty(currentWeapon))
                    {
                        TryAddSpawnEntry(currentWeapon, x, y, z, rotX, rotY, rotZ, ammo);
                    }

                    // reset for next section
                    currentWeapon = "";
                    x = y = z = 0.0f;
                    rotX = -90;
                    rotY = rotZ = 0;
                    ammo = 30;
                }
                else if (trimmed.StartsWith("Weapon=", StringComparison.OrdinalIgnoreCase))
                {
                    currentWeapon = trimmed.Substring(7).Trim();
                }
                else if (trimmed.StartsWith("X=", StringComparison.OrdinalIgnoreCase))
                {
                    // If TryParse fails, it sets the out variable to 0, so a malformed value
                    // becomes 0 and does not keep the earlier value or the default.
                    float.TryParse(trimmed.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out x);
                }
                else if (trimmed.StartsWith("Y=", StringComparison.OrdinalIgnoreCase))
                {
                    float.TryParse(trimmed.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out y);
                }
                else if (trimmed.StartsWith("Z=", StringComparison.OrdinalIgnoreCase))
                {
                    float.TryParse(trimmed.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out z);
                }
                else if (trimmed.StartsWith("RotX=", StringComparison.OrdinalIgnoreCase))
                {
                    float.TryParse(trimmed.Substring(5), NumberStyles.Float, CultureInfo.InvariantCulture, out rotX);
                }
                else if (trimmed.StartsWith("RotY=", StringComparison.OrdinalIgnoreCase))
                {
                    float.TryParse(trimmed.Substring(5), NumberStyles.Float, CultureInfo.InvariantCulture, out rotY);
                }
                else if (trimmed.StartsWith("RotZ=", StringComparison.OrdinalIgnoreCase))
                {
                    float.TryParse(trimmed.Substring(5), NumberStyles.Float, CultureInfo.InvariantCulture, out rotZ);
                }
                else if (trimmed.StartsWith("Ammo=", StringComparison.OrdinalIgnoreCase))
                {
                    // Unlike the float keys, this parse uses the current culture and the default
                    // integer style.
                    int.TryParse(trimmed.Substring(5), out ammo);
                }
            }

            // The last section has no header after it, so it is stored here.
            if (!string.IsNullOrEmpty(currentWeapon))
            {
                TryAddSpawnEntry(currentWeapon, x, y, z, rotX, rotY, rotZ, ammo);
            }

            if (ShowDisplayText)
            {
                Game.DisplayText($"Loaded {spawnEntries.Count} weapon pickup(s).", 4000);
            }
        }

        private void OnTick(object sender, EventArgs e)
        {
            // Clean expired pickups
            for (int i = activePickups.Count - 1; i >= 0; i--)
            {
                var ap = activePickups[i];
                // A pickup that no longer exists is taken to be collected, and its spawn point is
                // blocked.
                if (!ap.WeaponPickup.Exists())
                {
                    collectedPositions.Add(ap.SpawnPosition);
                    activePickups.RemoveAt(i);
                }
            }

            foreach (var entry in spawnEntries)
            {
                if (collectedPositions.Contains(entry.Position))
                {
                    // Allow respawn if player moved far enough
                    float distFromPlayer = Player.Character.Position.DistanceTo(entry.Position);
                    // Example: if the pickup was collected and the player is 40 units away, the
                    // point stays blocked; at 150 or more it is unblocked, but the check below
                    // still needs the player back inside 150 before it respawns.
                    if (distFromPlayer >= 150f)
                    {
                        collectedPositions.Remove(entry.Position);
                    }
                    else
                    {
                        continue; // still collected and player is near
                    }
                }

                float distance = Player.Character.Position.DistanceTo(entry.Position);

                bool alreadyExists = false;
                // A live pickup within 1 unit of the entry counts as already spawned; if reading a
                // pickup's position throws, that pickup is skipped.
                foreach (var active in activePickups)
                {
                    if (active.WeaponPickup.Exists())
                    {
                        float pickupDist;
                        try
                        {
                            pickupDist = active.WeaponPickup.Position.DistanceTo(entry.Position);
                        }
                        catch
                        {
                            continue;
                        }

                        if (pickupDist < 1.0f)
                        {
                            alreadyExists = true;
                            break;
                        }
                    }
                }

                // Spawning needs the player within 150 units and no existing pickup at this point.
                if (distance < 150f && !alreadyExists)
                {
                    Pickup weaponPickup = Pickup.CreateWeaponPickup(
                        entry.Position,
                        (Weapon)entry.WeaponId,
                        entry.Ammo,
                        entry.Rotation
                    );

                    // Only pickups that were really created are tracked, so a failed creation is
                    // tried again on a later tick.
                    if (weaponPickup != null && weaponPickup.Exists())
                    {
                        activePickups.Add(new ActivePickup(weaponPickup, entry.Position));
                    }
                }

                if (distance >= 150f)
                {
                    // When this entry is out of range, the sweep for vanished pickups runs again
                    // over the whole list, not only over this entry's pickup.
                    for (int i = activePickups.Count - 1; i >= 0; i--)
                    {
                        var ap = activePickups[i];
                        if (!ap.WeaponPickup.Exists())
                        {
                            collectedPositions.Add(ap.SpawnPosition);
                            activePickups.RemoveAt(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The Weapon value must be an integer; anything else shows a message and drops the whole
        /// section.
        /// </summary>
        private void TryAddSpawnEntry(string weaponValue, float x, float y, float z, float rotX, float rotY, float rotZ, int ammo)
        {
            if (!int.TryParse(weaponValue, out int weaponId))
            {
                Game.DisplayText("Invalid weapon ID (must be numeric): " + weaponValue, 5000);
                return;
            }

            spawnEntries.Add(new SpawnEntry(
                weaponId,
                new Vector3(x, y, z),
                new Vector3(rotX, rotY, rotZ),
                ammo
            ));
        }

        /// <summary>
        /// Holds one parsed section; it cannot change after construction.
        /// </summary>
        private class SpawnEntry
        {
            public int WeaponId { get; }
            public Vector3 Position { get; }
            public Vector3 Rotation { get; }
            public int Ammo { get; }

            public SpawnEntry(int weaponId, Vector3 position, Vector3 rotation, int ammo)
            {
                WeaponId = weaponId;
                Position = position;
                Rotation = rotation;
                Ammo = ammo;
            }
        }

        /// <summary>
        /// Links a spawned pickup to the entry position it came from, so when the pickup disappears
        /// the right spawn point can be marked collected.
        /// </summary>
        private class ActivePickup
        {
            public Pickup WeaponPickup { get; }
            public Vector3 SpawnPosition { get; }

            public ActivePickup(Pickup weaponPickup, Vector3 spawnPosition)
            {
                WeaponPickup = weaponPickup;
                SpawnPosition = spawnPosition;
            }
        }
    }
}
