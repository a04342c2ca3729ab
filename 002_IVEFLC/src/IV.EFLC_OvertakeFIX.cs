/*
 * Runs as a game script that, on each tick while the player sits in a vehicle, holds back the
 * nearest vehicle behind so it waits instead of pushing on. The constructor loads key and timing
 * settings from an .ini file. Each tick reloads angle and distance thresholds for the player's
 * current model from a .dat file before searching. FindVehicle filters nearby vehicles through
 * IsValidVehicle and IsInDetectionRange, StopVehicle tells the chosen driver to stand still, and
 * UnfreezeVehicle later clears that task. The fields lastStoppedVehicle, lastVehicleStopTime and
 * the two movement flags carry state between these steps and ticks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;

namespace IV_EFLC
{
    /// <summary>
    /// Each tick while the player sits in a vehicle, finds the closest valid vehicle behind within
    /// the gap for its type and makes its driver stand still; the last stopped vehicle is released
    /// once its time is up or the player moves.
    /// </summary>
    public class OvertakeFIX : Script
    {
        /// <summary>
        /// Toggle key for the debug messages; replaced by the .ini LOG_KEY entry when that value
        /// parses as a Keys name, ignoring case.
        /// </summary>
        private Keys LOG_KEY = Keys.O;

        /// <summary>
        /// Flipped by the log key; when true, UnfreezeVehicle prints the elapsed hold time and
        /// model hash on every tick a vehicle is held.
        /// </summary>
        private bool displayTextEnabled = false;
        private bool playerMovedSinceVehicleUnfreeze = true; // True = player moved since last vehicle unfreeze
        private bool canStopNextVehicle = true; // True = player has moved enough to allow new freeze
        /// <summary>
        /// Unsigned hash of the player's current vehicle, refreshed each tick before the search.
        /// </summary>
        private uint playerVehHash;

        /// <summary>
        /// Model hashes grouped by class; GetDetection tests these sets in bike, limo, truck, van
        /// order, so a hash found in more than one set takes the first match.
        /// </summary>
        private readonly HashSet<uint> bikeHashes = new HashSet<uint> {
            1672195559, 3723957976, 4180675781, 3403504941, 2464508460,
            2006142190, 3886915065, 2623969160, 2535109211, 2452219115, 
            55628203, 1265391242, 4039289119, 584879743, 301427732, 
            4135840458, 802082487, 2688780135, 1203311498, 3385765638,
            4260343491, 3935799761, 788045382, 4154065143, 4217198264,
            3676349299, 3724934023
        };
        
        private readonly HashSet<uint> limoHashes = new HashSet<uint> {
            4180339789, 2333339779
        };
        
        /// <summary>
        /// Vehicles whose model is in this set are also pinned with FreezePosition by StopVehicle.
        /// </summary>
        private readonly HashSet<uint> truckHashes = new HashSet<uint>
        {
            2053223216, 850991848, 3581397346,
            1938952078, 1353720154, 904750859,
            569305213, 207497487, 2287941233,
            2157618379, 3448987385, 1677715180,
            1917016601, 3195007082, 2396846736
        };

        private readonly HashSet<uint> vanHashes = new HashSet<uint>()
        {
            4011757448, 1747439474, 1911513875, 2394394458
        };

        /// <summary>
        /// SIDE_DETECTION is the dot-product limit used by IsInDirection; the DISTANCE_TO_* fields
        /// are the largest gaps per target class, in world units. LoadVehicleConfig overwrites all
        /// six on every tick.
        /// </summary>
        private float SIDE_DETECTION;
        private float DISTANCE_TO_BIKE;
        private float DISTANCE_TO_CAR;
        private float DISTANCE_TO_LIMO;
        private float DISTANCE_TO_TRUCK;
        private float DISTANCE_TO_VAN;
        /// <summary>
        /// STOP_DURATION, in milliseconds, is both the stand-still task length and the hold time
        /// UnfreezeVehicle waits out while the player stays stopped.
        /// </summary>
        private int STOP_DURATION = 18000;
        /// <summary>
        /// Milliseconds for which the last stopped vehicle is kept out of FindVehicle while the
        /// player is stopped.
        /// </summary>
        private int RECOGNITION_DELAY = 20000;

        private Vehicle lastStoppedVehicle;
        private DateTime lastVehicleStopTime;

        /// <summary>
        /// InvariantCulture means a dot is the decimal separator whatever the system locale. On
        /// failure the out parameter sets the field to 0 rather than keeping its earlier value, and
        /// only a message is shown.
        /// </summary>
        private void TryParseFloat(string value, ref float variable)
        {
            if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out variable))
                Game.DisplayText("Invalid value for variable in .ini file!");
        }

        /// <summary>
        /// Parses with the current culture; as with TryParseFloat, a bad value sets the field to 0.
        /// </summary>
        private void TryParseInt(string value, ref int variable)
        {
            if (!int.TryParse(value, out variable))
                Game.DisplayText("Invalid value for variable in .ini file!");
        }

        /// <summary>
        /// Resets only the .ini settings; the angle and distance settings have their own defaults
        /// in DefaultVehicleConfig.
        /// </summary>
        private void DefaultConfig()
        {
            LOG_KEY = Keys.O;
            STOP_DURATION = 18000;
            RECOGNITION_DELAY = 20000;
        }

        /// <summary>
        /// Reads KEY=VALUE lines, skipping blank lines, lines starting with #, and lines that do
        /// not split into exactly two parts on '='. Unknown keys are ignored and absent keys keep
        /// their current values, which is why the constructor calls DefaultConfig first.
        /// </summary>
        private void LoadConfig()
        {
            try
            {
                string filePath = "scripts/IV.EFLC_OvertakeFIX.ini";
                if (!File.Exists(filePath))
                {
                    Game.DisplayText("IV.EFLC_OvertakeFIX.ini file not found! Using default settings!");
                    DefaultConfig();
                    return;
                }

                // An unparseable LOG_KEY is ignored silently, while numeric keys go through
                // TryParseInt and its message.
                var settings = new Dictionary<string, Action<string>>
                {
                    ["LOG_KEY"] = value => { if (Enum.TryParse(value, true, out Keys parsed)) LOG_KEY = parsed; },
                    ["STOP_DURATION"] = value => TryParseInt(value, ref STOP_DURATION),
                    ["RECOGNITION_DELAY"] = value => TryParseInt(value, ref RECOGNITION_DELAY)
                };

                foreach (var line in File.ReadLines(filePath))
                {
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#")) continue;

                    var parts = line.Split('=');
                    if (parts.Length != 2) continue;

                    string key = parts[0].Trim();
                    string value = parts[1].Trim();

                    if (settings.TryGetValue(key, out var setter))
                        setter(value);
                }
            }
            catch (Exception ex)
            {
                // Any read error falls back to the defaults, which also discards values already
                // applied from earlier lines.
                Game.DisplayText("Error loading IV.EFLC_OvertakeFIX.ini: " + ex.Message);
                DefaultConfig();
            }
        }

        /// <summary>
        /// With these, a target counts as behind when the dot product of the player's heading and
        /// the unit direction to it is at most -0.95; the largest gaps are bike 7, car 9, van 10,
        /// limo 10.5 and truck 11 units.
        /// </summary>
        private void DefaultVehicleConfig()
        {
            SIDE_DETECTION = -0.95f;
            DISTANCE_TO_BIKE = 7.0f;
            DISTANCE_TO_CAR = 9.0f;
            DISTANCE_TO_LIMO = 10.5f;
            DISTANCE_TO_TRUCK = 11.0f;
            DISTANCE_TO_VAN = 10f;
        }

        /// <summary>
        /// Finds the first line whose key is the decimal text of the unsigned model hash and reads
        /// six comma-separated numbers in the order side threshold, bike, car, limo, truck, van;
        /// extra values are ignored. Fewer than six values, no matching line, a missing file or an
        /// exception all fall back to DefaultVehicleConfig. Because the tick calls this every time,
        /// edits to the file take effect while the game runs.
        /// </summary>
        private void LoadVehicleConfig(uint vehicleHash)
        {
            string filePath = "scripts/IV.EFLC_OvertakeFIX.dat";
            try
            {
                if (!File.Exists(filePath))
                {
                    Game.DisplayText("IV.EFLC_OvertakeFIX.dat not found! Using default settings!");
                    DefaultVehicleConfig();
                    return;
                }

                IEnumerable<string> lines = File.ReadLines(filePath);
                string vehicleHashString = vehicleHash.ToString();

                foreach (string line in lines)
                {
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                        continue;

                    string[] keyValue = line.Split('=');
                    if (keyValue.Length != 2)
                        continue;

                    string key = keyValue[0].Trim();
                    string value = keyValue[1].Trim();

                    if (key == vehicleHashString)
                    {
                        string[] values = value.Split(',');
                        if (values.Length < 6)
                        {
                            Game.DisplayText($"Invalid format for {vehicleHash} in .dat file!");
                            DefaultVehicleConfig();
                            return;
                        }
                        TryParseFloat(values[0], ref SIDE_DETECTION);
                        TryParseFloat(values[1], ref DISTANCE_TO_BIKE);
                        TryParseFloat(values[2], ref DISTANCE_TO_CAR);
                        TryParseFloat(values[3], ref DISTANCE_TO_LIMO);
                        TryParseFloat(values[4], ref DISTANCE_TO_TRUCK);
                        TryParseFloat(values[5], ref DISTANCE_TO_VAN);
                        return;
                    }
                }

                Game.DisplayText($"No config found for {vehicleHash}, using default settings.");
                DefaultVehicleConfig();
            }
            catch (Exception ex)
            {
                Game.DisplayText("Error loading IV.EFLC_OvertakeFIX.dat: " + ex.Message);
                DefaultVehicleConfig();
            }
        }

        /// <summary>
        /// Game hashes are signed ints; the cast keeps the bits so they match the unsigned values
        /// in the sets, e.g. -1 becomes 4294967295.
        /// </summary>
        private bool IsBike(int modelHash) => bikeHashes.Contains((uint)modelHash);
        private bool IsLimo(int modelHash) => limoHashes.Contains((uint)modelHash);
        private bool IsTruck(int modelHash) => truckHashes.Contains((uint)modelHash);
        private bool IsVan(int modelHash) => vanHashes.Contains((uint)modelHash);

        /// <summary>
        /// Besides existing and not being the player's own, a vehicle must either differ from the
        /// last stopped one or have a stop time at least recognitionDelay ms old. Requiring
        /// playerMovedSinceVehicleUnfreeze means nothing qualifies after a release until the player
        /// moves again.
        /// </summary>
        private bool IsValidVehicle(Vehicle veh, Vehicle playerVeh, int recognitionDelay)
        {
            return veh.Exists() &&
                   veh != playerVeh &&
                   (veh != lastStoppedVehicle || (DateTime.Now - lastVehicleStopTime).TotalMilliseconds >= recognitionDelay) &&
                   playerMovedSinceVehicleUnfreeze;
        }
        
        /// <summary>
        /// Returns the one configured threshold for every model.
        /// </summary>
        private float GetSideDetectionThreshold(int modelHash)
        {
            return SIDE_DETECTION;
        }

        private static float LengthSquared(Vector3 vec)
        {
            return vec.X * vec.X + vec.Y * vec.Y + vec.Z * vec.Z;
        }

        /// <summary>
        /// The dot of the heading and the unit vector to the other vehicle is 1 straight ahead, 0
        /// to the side and -1 straight behind. With the default -0.95, only vehicles within about
        /// 18 degrees of directly behind pass, since cos 18° is about 0.95.
        /// </summary>
        private bool IsInDirection(Vehicle playerVeh, Vehicle veh, Vector3 playerPosition)
        {
            Vector3 relativePosition = veh.Position - playerPosition;
            float distanceSquared = LengthSquared(relativePosition);

            // A vehicle at almost the same point gives no usable direction and would mean dividing
            // by a near-zero distance, so it is rejected.
            if (distanceSquared < 0.0001f)
                return false;

            float distance = (float)Math.Sqrt(distanceSquared);
            float threshold = GetSideDetectionThreshold(veh.Model.Hash);

            float dot = Vector3.Dot(playerVeh.Direction, relativePosition / distance);
            return dot <= threshold;
        }

        private float GetMaxDetectionDistance(uint playerVehHash, uint targetVehHash)
        {
            // The target hash is cast back to int so the class checks can cast it to uint again
            // without change.
            return GetDetection((int)targetVehHash);
        }

        private float GetDetection(int targetVehHash) =>
            IsBike(targetVehHash) ? DISTANCE_TO_BIKE :
            IsLimo(targetVehHash) ? DISTANCE_TO_LIMO :
            IsTruck(targetVehHash) ? DISTANCE_TO_TRUCK :
            IsVan(targetVehHash) ? DISTANCE_TO_VAN :
            DISTANCE_TO_CAR;
        
        /// <summary>
        /// Rejects vehicles whose height differs from the player's by more than 10 units, so a
        /// vehicle on another level is not stopped.
        /// </summary>
        private bool IsZAxisAligned(Vector3 a, Vector3 b, float maxZDifference = 10.0f)
        {
            return Math.Abs(a.Z - b.Z) <= maxZDifference;
        }
        
        /// <summary>
        /// All three tests must pass. Example with defaults: a car 8 units directly behind passes,
        /// while a bike at the same spot fails because its limit is 7.
        /// </summary>
        private bool IsInDetectionRange(Vehicle veh, Vehicle playerVeh, float distance, Vector3 playerPosition)
        {
            float maxDistance = GetMaxDetectionDistance(playerVehHash, (uint)veh.Model.Hash);
            
            bool inDirection = IsInDirection(playerVeh, veh, playerPosition);
            bool zAligned = IsZAxisAligned(playerVeh.Position, veh.Position);
            
            return distance <= maxDistance && inDirection && zAligned;
        }

        /// <summary>
        /// Returns the nearest vehicle within 40 units that is valid and in range, or null. The
        /// 40-unit radius exceeds every default gap, so it only cuts off detection if a .dat
        /// distance is set above 40.
        /// </summary>
        private Vehicle FindVehicle(Vehicle playerVeh, int recognitionDelay)
        {
            Vector3 playerPos = playerVeh.Position;
            float closestDistance = float.MaxValue;
            Vehicle closestVehicle = null;

            var nearbyVehicles = World.GetVehicles(playerPos, 40f)
                .Where(veh => IsValidVehicle(veh, playerVeh, recognitionDelay));

            foreach (var veh in nearbyVehicles)
            {
                if (!IsValidVehicle(veh, playerVeh, recognitionDelay))
                    continue;

                float distance = (veh.Position - playerPos).Length();

                // The closest in-range vehicle wins.
                if (distance < closestDistance && IsInDetectionRange(veh, playerVeh, distance, playerPos))
                {
                    closestVehicle = veh;
                    closestDistance = distance;
                }
            }

            return closestVehicle;
        }

        /// <summary>
        /// Acts only when the driver exists and is not the player, the player is stopped and
        /// canStopNextVehicle is still set, so at most one vehicle is stopped during one stop of
        /// the player.
        /// </summary>
        private void StopVehicle(Vehicle vehBehind, bool playerStopped)
        {
            Ped driver = vehBehind.GetPedOnSeat(VehicleSeat.Driver);
            if (driver != null && driver.Exists() && driver != Player.Character &&
                playerStopped && canStopNextVehicle)
            {
                driver.Task.StandStill(STOP_DURATION);
                // Trucks alone are also pinned in place; UnfreezeVehicle clears this.
                if (IsTruck(vehBehind.Model.Hash))
                    vehBehind.FreezePosition = true;

                // IsValidVehicle and UnfreezeVehicle read this vehicle and time later.
                lastStoppedVehicle = vehBehind;
                lastVehicleStopTime = DateTime.Now;
                canStopNextVehicle = false; // Block new freeze until player moves
            }
        }

        /// <summary>
        /// Releases the held vehicle by clearing its driver's tasks and its position freeze, then
        /// forgets it and blocks further stops until the player moves.
        /// </summary>
        private void UnfreezeVehicle(bool playerStopped)
        {
            if (lastStoppedVehicle?.Exists() != true) return;

            // Example: a vehicle stopped at 0 ms and checked at 12000 ms with the player still
            // stopped is kept; at 18000 ms, or on any tick once the player moves, it is released.
            var elapsedTime = (DateTime.Now - lastVehicleStopTime).TotalMilliseconds;
            if (displayTextEnabled) Game.DisplayText($"Stopped time: {elapsedTime} ms. Model Hash: {(uint)lastStoppedVehicle.Model.Hash}");

            // While the player is still stopped, the hold lasts STOP_DURATION; once the player
            // moves, the vehicle is released on the next tick.
            if (playerStopped && elapsedTime < STOP_DURATION) return;

            // The hash is read before the reference is cleared so the debug message can still
            // report it.
            int modelHash = lastStoppedVehicle.Model.Hash;

            var driver = lastStoppedVehicle.GetPedOnSeat(VehicleSeat.Driver);
            if (driver?.Exists() == true)
            {
                driver.Task.ClearAll();
            }
            // Only trucks are frozen in StopVehicle, but clearing the flag on any vehicle is
            // harmless; it is cleared even if the driver no longer exists.
            lastStoppedVehicle.FreezePosition = false;

            lastStoppedVehicle = null;
            playerMovedSinceVehicleUnfreeze = false; // Wait until player moves before freezing again
            canStopNextVehicle = false; // Block new freeze until player moves

            if (displayTextEnabled) Game.DisplayText($"Unfreezing Vehicle: {(uint)modelHash}");
        }

        /// <summary>
        /// Defaults are applied before the file is read so keys missing from it keep them; Interval
        /// 0 requests the shortest tick interval.
        /// </summary>
        public OvertakeFIX()
        {
            DefaultConfig();
            LoadConfig();
            Interval = 0;
            Tick += OvertakeFIX_Tick;
            KeyDown += OvertakeFIX_KeyDown;
        }

        /// <summary>
        /// Any exception in a tick is swallowed, so a failure skips the rest of that tick and the
        /// next tick starts over.
        /// </summary>
        private void OvertakeFIX_Tick(object sender, EventArgs e)
        {
            try
            {
                // On foot, a vehicle still held is released once its time is up.
                if (!Player.Character.isInVehicle()) { UnfreezeVehicle(true); return; }

                Vehicle playerVeh = Player.Character.CurrentVehicle;
                // With no usable vehicle the tick ends here, without searching or releasing.
                if (playerVeh == null || !playerVeh.Exists()) return;

                playerVehHash = (uint)playerVeh.Model.Hash;
                LoadVehicleConfig(playerVehHash);

                // Below 0.1 speed units the player counts as stopped; any higher speed sets both
                // flags below again.
                bool playerStopped = playerVeh.Speed < 0.1f;

                // Reset flags when player moves
                if (!playerStopped)
                {
                    playerMovedSinceVehicleUnfreeze = true;
                    lastVehicleStopTime = DateTime.Now;
                    
                    canStopNextVehicle = true;
                }

                // While stopped, the vehicle just frozen is ignored for the full delay, so it is not
                // stopped again while UnfreezeVehicle checks its timer.
                int recognitionDelay = playerStopped ? RECOGNITION_DELAY : 1;

                var vehicleToStop = FindVehicle(playerVeh, recognitionDelay);

                if (vehicleToStop != null)
                {
                    StopVehicle(vehicleToStop, playerStopped);
                }

                // Runs whether or not a target was found, so a held vehicle is released even
                // while other vehicles are behind.
                UnfreezeVehicle(playerStopped);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the configured key has an effect; each press flips debug output and shows the new
        /// state on screen.
        /// </summary>
        private void OvertakeFIX_KeyDown(object sender, GTA.KeyEventArgs e)
        {
            if (e.Key == LOG_KEY)
            {
                displayTextEnabled = !displayTextEnabled;
                Game.DisplayText($"DisplayText {(displayTextEnabled ? "Enabled" : "Disabled")}");
            }
        }
    }
}
