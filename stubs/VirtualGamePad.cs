// Stand-in for the gamepad, a device: an SDL virtual game controller attached in the game's own
// process, which MonoGame's GamePad.GetState(PlayerIndex.One) reads as it reads a real pad.
// Compiled into the tests only. SDL passes its input on while the game's run loop pumps events.
using System;
using System.Runtime.InteropServices;

namespace MonstersShootinMonsters
{
	public class VirtualGamePad
	{
		const string sdl = "libSDL2-2.0.so.0";
		
		// SDL_GameControllerAxis and SDL_GameControllerButton numbers
		public const int LeftX = 0, LeftY = 1, RightX = 2, RightY = 3, TriggerLeft = 4, TriggerRight = 5;
		public const int A = 0, Back = 4, DPadUp = 11, DPadDown = 12;
		
		[StructLayout(LayoutKind.Sequential)]
		struct SDL_VirtualJoystickDesc
		{
			public ushort version, type, naxes, nbuttons, nhats, vendor_id, product_id, padding;
			public uint button_mask, axis_mask;
			public IntPtr name, userdata, Update, SetPlayerIndex, Rumble, RumbleTriggers, SetLED, SendEffect;
		}
		
		[DllImport(sdl)] static extern int SDL_JoystickAttachVirtualEx(ref SDL_VirtualJoystickDesc desc);
		[DllImport(sdl)] static extern IntPtr SDL_JoystickOpen(int device_index);
		[DllImport(sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
		[DllImport(sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
		
		IntPtr joystick;
		
		public VirtualGamePad()
		{
			SDL_VirtualJoystickDesc desc = new SDL_VirtualJoystickDesc();
			desc.version = 1;
			desc.type = 1; // SDL_JOYSTICK_TYPE_GAMECONTROLLER
			desc.naxes = 6;
			desc.nbuttons = 15;
			desc.button_mask = (1u << 15) - 1;
			desc.axis_mask = (1u << 6) - 1;
			desc.name = Marshal.StringToHGlobalAnsi("Virtual pad");
			joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtualEx(ref desc));
			if (joystick == IntPtr.Zero)
				throw new InvalidOperationException("SDL attached no virtual game controller");
			// a trigger's whole range maps onto 0 to 1, so a released trigger is the lowest value
			Axis(TriggerLeft, -32768);
			Axis(TriggerRight, -32768);
		}
		
		public void Axis(int axis, float value)
		{
			SDL_JoystickSetVirtualAxis(joystick, axis, (short)Math.Clamp(value, -32768f, 32767f));
		}
		
		public void Button(int button, bool down)
		{
			SDL_JoystickSetVirtualButton(joystick, button, (byte)(down ? 1 : 0));
		}
	}
}
