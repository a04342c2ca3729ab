/*
 * Lets the player step through weapon IDs with numpad keys and give the selected weapon to their
 * character. The constructor loads per-ID ammo from an ini file once, then hooks the tick handler.
 * Each tick passes one shared timing gate before reading keys. Stepping wraps between the minimum
 * and maximum ID and skips excluded IDs. Spawning gives the ammo from the ini, or the default,
 * through the native give-weapon call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using GTA;
using GTA.Native;

namespace IV_EFLC
{
    public class WeaponIdSpawner : Script
    {
        const string IniPath = "scripts/IV.EFLC_WeaponIDSpawner.ini";

        /// <summary>
        /// Filled only by LoadAmmoSettings; any ID not listed gets defaultAmmo.
        /// </summary>
        Dictionary<int, int> ammoByWeaponId = new Dictionary<int, int>();

        int MinWeaponId = 1;
        int MaxWeaponId = 120;

        int weaponId = 1;
        int defaultAmmo = 100;

        Keys increaseKey = Keys.NumPad8;
        Keys decreaseKey = Keys.NumPad2;
        Keys spawnKey = Keys.NumPad5;

        int lastKeyTime = 0;
        int KeyDelay = 100;

        public WeaponIdSpawner()
        {
            LoadAmmoSettings();
            Tick += OnTick;
        }

        void OnTick(object sender, EventArgs e)
        {
            // The gate resets lastKeyTime whenever the delay has passed, even with no key held, so
            // keys are sampled at most once per KeyDelay.
            if (!CanUseKey())
                return;

            if (Game.isKeyPressed(increaseKey))
            {
                // Loops until it lands on an allowed ID, e.g. from 36 it passes 37–40 and stops at
                // 41; from 120 it wraps to 1.
                do
                {
                    weaponId++;
                    if (weaponId > MaxWeaponId)
                        weaponId = MinWeaponId;

                } while (ExcludedWeaponIds(weaponId));

                Game.DisplayText($"Weapon ID: {weaponId}", 1200);
            }

            if (Game.isKeyPressed(decreaseKey))
            {
                do
                {
                    // Mirrors the increase loop, e.g. from 41 it skips down to 36; from 1 it wraps
                    // to 120.
                    weaponId--;
                    if (weaponId < MinWeaponId)
                        weaponId = MaxWeaponId;
                    
                } while (ExcludedWeaponIds(weaponId));

                Game.DisplayText($"Weapon ID: {weaponId}", 1200);
            }

            // If a step key and this key are held on the same tick, the newly selected ID is
            // given.
            if (Game.isKeyPressed(spawnKey))
            {
                GiveWeaponToPlayer();
            }
        }

        void GiveWeaponToPlayer()
        {
            Ped ped = Player.Character;
            if (ped == null || !ped.Exists())
                return;

            try
            {
                if (ExcludedWeaponIds(weaponId))
                {
                    Game.DisplayText($"Weapon ID {weaponId} is excluded!", 1000);
                    return;
                }

                int ammo = GetAmmoForWeaponId(weaponId);

                Function.Call("GIVE_WEAPON_TO_CHAR",
                    ped,
                    weaponId,
                    ammo,
                    0);
            }
            catch
            {
                Game.DisplayText($"Invalid weapon ID: {weaponId}", 1200);
            }
        }

        bool CanUseKey()
        {
            int now = Game.GameTime;
            if (now - lastKeyTime < KeyDelay)
                return false;

            lastKeyTime = now;
            return true;
        }

		// Exclude certain weapon IDs from spawning
		bool ExcludedWeaponIds(int id)
		{
			if (id >= 37 && id <= 40)		// Exclude 37-40
				return true;
			if (id >= 46 && id <= 57)		// Exclude 46-57
				return true;
			return false;
		}

        void LoadAmmoSettings()
        {
            ammoByWeaponId.Clear();

            if (!File.Exists(IniPath))
            {
                Game.DisplayText("IV.EFLC_WeaponIDSpawner.ini not found (using default ammo)!", 2000);
                return;
            }

            foreach (var raw in File.ReadAllLines(IniPath))
            {
                string line = raw.Trim();

                if (string.IsNullOrEmpty(line) || line.StartsWith(";"))
                    continue;

                // Strips inline comments, e.g. "5 = 250 ; note" becomes "5 = 250".
                int comment = line.IndexOf(';');
                if (comment >= 0)
                    line = line.Substring(0, comment).Trim();

                int eq = line.IndexOf('=');
                // Skips lines with no '=', an empty key ('=' first) or nothing after '='.
                if (eq <= 0 || eq >= line.Length - 1)
                    continue;

                string key = line.Substring(0, eq).Trim();
                string val = line.Substring(eq + 1).Trim();

                // This local weaponId shadows the field, so parsing never changes the selected ID.
                if (int.TryParse(key, out int weaponId) &&
                    int.TryParse(val, out int ammo))
                {
                    if (ammo < 0)
                        ammo = 0;

                    // Negative ammo is clamped to 0; a repeated ID keeps its last value.
                    ammoByWeaponId[weaponId] = ammo;
                }
            }
        }

        int GetAmmoForWeaponId(int id)
        {
            if (ammoByWeaponId.TryGetValue(id, out int ammo))
                return ammo;

            return defaultAmmo;
        }
    }
}
