/* Stand-in for Windows' user32 keybd_event and XInput's XInputGetState, built as libuser32.so and
   libxinput1_3.so beside the scripts: not the operating system's input queue nor a device, only
   enough for the camera part to run. Key events are printed; controller 0 answers with the
   triggers last set by the stand-in game's `pad` command. */
#include <stdio.h>

typedef struct
{
    unsigned short wButtons;
    unsigned char bLeftTrigger, bRightTrigger;
    short sThumbLX, sThumbLY, sThumbRX, sThumbRY;
} XINPUT_GAMEPAD;

typedef struct
{
    unsigned int dwPacketNumber;
    XINPUT_GAMEPAD Gamepad;
} XINPUT_STATE;

static XINPUT_STATE pad;

void keybd_event(unsigned char vk, unsigned char scan, unsigned int flags, void *extra)
{
    printf("key 0x%02X %s\n", vk, (flags & 0x0002) ? "up" : "down");
    fflush(stdout);
}

unsigned int XInputGetState(unsigned int index, XINPUT_STATE *state)
{
    if (index != 0)
        return 1167; /* ERROR_DEVICE_NOT_CONNECTED */
    *state = pad;
    return 0;
}

void SetPadTriggers(unsigned char left, unsigned char right)
{
    pad.Gamepad.bLeftTrigger = left;
    pad.Gamepad.bRightTrigger = right;
    pad.dwPacketNumber++;
}
