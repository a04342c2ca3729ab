/*
 * While the player holds the camera weapon, each 100 ms tick hides the HUD and radar and destroys
 * the mobile phone during aiming, restores HUD and radar otherwise, and sends a synthetic F12
 * press when the shutter is pressed. Aiming comes from the game's Aim key or controller 0's left
 * trigger; the shutter comes from Aim plus Attack, or from both triggers. Two flags carry state
 * between ticks: hudHidden lets a weapon switch restore the HUD once, and triggered limits F12 to
 * one press per shutter hold.
 */
using System;
using System.Runtime.InteropServices;
using GTA;
using GTA.Native;

namespace IV_EFLC
{
    public class CameraTriggersSteamScreenshot : Script
    {
        /// <summary>
        /// Windows virtual-key code handed to keybd_event by TriggerF12.
        /// </summary>
        private const byte VK_F12 = 0x7B;
        private const uint KEYEVENTF_KEYUP = 0x0002;
        private const byte XINPUT_GAMEPAD_LEFT_TRIGGER = 0x01;
        private const byte XINPUT_GAMEPAD_RIGHT_TRIGGER = 0x02;

        // Key simulation
        [DllImport("user32.dll", EntryPoint = "keybd_event")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        // Controller detection
        [DllImport("xinput1_3.dll", EntryPoint = "XInputGetState")]
        private static extern uint XInputGetState(uint dwUserIndex, out XINPUT_STATE pState);

        /// <summary>
        /// Sequential layout keeps field order matching the native structure that XInputGetState
        /// fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct XINPUT_GAMEPAD
        {
            public ushort wButtons;
            public byte bLeftTrigger;
            public byte bRightTrigger;
            public short sThumbLX;
            public short sThumbLY;
            public short sThumbRX;
            public short sThumbRY;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct XINPUT_STATE
        {
            public uint dwPacketNumber;
            public XINPUT_GAMEPAD Gamepad;
        }

        /// <summary>
        /// Edge latch: set after F12 is sent, cleared only once the shutter is released.
        /// </summary>
        private bool triggered = false;
        /// <summary>
        /// True while the HUD was hidden on the last camera tick, so leaving the camera weapon can
        /// restore it.
        /// </summary>
        private bool hudHidden = false;

        public CameraTriggersSteamScreenshot()
        {
            this.Tick += OnTick;
            this.Interval = 100;
        }

        /// <summary>
        /// Polls controller 0 only; any nonzero return counts as not pressed. Both triggers must
        /// exceed 30 on the 0–255 scale, so 31 on each fires and 30 does not.
        /// </summary>
        private bool IsControllerShutterPressed()
        {
            XINPUT_STATE state = new XINPUT_STATE();
            uint result = XInputGetState(0, out state);

            if (result == 0) // ERROR_SUCCESS
            {
                return (state.Gamepad.bLeftTrigger > 30 && state.Gamepad.bRightTrigger > 30);
            }
            return false;
        }

        private bool IsControllerLTPressed()
        {
            XINPUT_STATE state = new XINPUT_STATE();
            uint result = XInputGetState(0, out state);
            return (result == 0 && state.Gamepad.bLeftTrigger > 30);
        }

        public void OnTick(object sender, EventArgs e)
        {
            if (Player.Character == null || !Player.Character.Exists()) return;

            Weapon current = Player.Character.Weapons.Current;
            bool shutterPressed = Game.isGameKeyPressed(GameKey.Aim) && Game.isGameKeyPressed(GameKey.Attack);
            bool controllerShutterPressed = IsControllerShutterPressed();

            if (current == Weapon.Misc_Camera)
            {
                // Hide HUD while aiming the camera (keyboard aim or controller LT)
                bool aimPressed = Game.isGameKeyPressed(GameKey.Aim) | IsControllerLTPressed();
                // Recorded every camera tick, so it always reflects the most recent aim state.
                hudHidden = aimPressed;
                if (aimPressed)
                {
                    Function.Call("DISPLAY_HUD", false);
                    Function.Call("DISPLAY_RADAR", false);
                    Function.Call("DESTROY_MOBILE_PHONE");
                }
                else
                {
                    Function.Call("DISPLAY_HUD", true);
                    Function.Call("DISPLAY_RADAR", true);
                }

                // Keyboard and controller shutters are combined, so either one alone fires.
                if (shutterPressed || controllerShutterPressed)
                {
                    if (!triggered)
                    {
                        TriggerF12();
                        triggered = true;
                    }
                }
                else
                {
                    // Rearms the latch so the next press sends F12 again.
                    triggered = false;
                }
            }
            else if (hudHidden)
            {
                // Switching away from the camera while aiming shows HUD and radar again.
                Function.Call("DISPLAY_HUD", true);
                Function.Call("DISPLAY_RADAR", true);
                hudHidden = false;
            }
        }

        private void TriggerF12()
        {
            // Key-down then key-up is sent at once, forming a single complete F12 press.
            keybd_event(VK_F12, 0, 0, UIntPtr.Zero);
            keybd_event(VK_F12, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        }
    }
}
