/*
 * Registers system-wide key combinations with the Win32 RegisterHotKey call and runs a callback
 * when one fires. Each registered instance sits in a static dictionary keyed by its Id. The first
 * successful registration hooks ComponentDispatcher.ThreadFilterMessage. That filter looks up each
 * WM_HOTKEY message's wParam in the dictionary and invokes the matching Action. Registration
 * passes a null window handle, so the messages arrive on the registering thread's queue.
 * Unregister or Dispose removes the entry again.
 */
using ELeetX.Core.Models;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using System.Text;

namespace ELeetX.Core.Models
{
	public class HotKey : IDisposable
	{
		/// <summary>
		/// Shared by all instances and created lazily on the first successful Register. It holds a
		/// reference to every registered hotkey.
		/// </summary>
		private static Dictionary<int, HotKey> _dictHotKeyToCalBackProc;

		[DllImport("user32.dll")]
		private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vlc);

		[DllImport("user32.dll")]
		private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

		public const int WmHotKey = 0x0312;

		private bool _disposed = false;

        public HotKey(Key key, ModifierKeys keyModifiers, Action<HotKey> action = null, bool register = true)
		{
			Key = key;
			KeyModifiers = keyModifiers;
			// Packs the key into the low 16 bits and the modifiers above them. For example, Key.A
			// (44) with Control (2) gives 44 + 2 * 65536 = 131116.
			Id = (int)Key + (int)KeyModifiers * 0x10000;
			Action = action;
			if (register)
				Register();
        }

        /// <summary>
        /// Builds a hotkey from a HID modifier byte without registering it. Each mask tests the
        /// left and right bits together, so 0x10 (right control) also sets Control.
        /// </summary>
        public HotKey(Key key, byte keyModifiers, byte hidcode)
		{
			Key = key;
            Modifiers = keyModifiers;
            HidCode = hidcode;
			if ((keyModifiers & 0x11) != 0)
            {
			    KeyModifiers = ModifierKeys.Control;
			}
            if ((keyModifiers & 0x22) != 0)
            {
                KeyModifiers |= ModifierKeys.Shift;
            }
            if ((keyModifiers & 0x44) != 0)
            {
                KeyModifiers |= ModifierKeys.Alt;
            }
            if ((keyModifiers & 0x88) != 0)
            {
                KeyModifiers |= ModifierKeys.Windows;
            }
            // The same Id as the other constructor gives.
            Id = (int)Key + (int)KeyModifiers * 0x10000;
        }

        public override string ToString()
        {

            StringBuilder sb = new StringBuilder();

            if (KeyModifiers.HasFlag(ModifierKeys.Control))
            {
                sb.Append("Ctrl + ");
            }
            if (KeyModifiers.HasFlag(ModifierKeys.Shift))
            {
                sb.Append("Shift + ");
            }
            if (KeyModifiers.HasFlag(ModifierKeys.Alt))
            {
                sb.Append("Alt + ");
            }
            if (KeyModifiers.HasFlag(ModifierKeys.Windows))
            {
                sb.Append("Win + ");
            }

            // Append the primary key
            sb.Append(Key);

            return sb.ToString();
        }
        public Key Key { get; private set; }

		public ModifierKeys KeyModifiers { get; private set; }

        public byte Modifiers { get; private set; }

        public byte HidCode { get; private set; }

        public int Id { get; set; }

		public Action<HotKey> Action { get; set; }

		private bool _isRegister;
		public bool IsRegister
		{
			get { return _isRegister; }
			// A change registers or unregisters the key.
			set
			{
				if (_isRegister != value)
				{
					if (value)
						Register();
					else
						Unregister();
				}
			}
		}

		public bool Register()
		{
			// Converts the WPF Key to a Win32 virtual-key code. The ModifierKeys values cast
			// directly because they match the MOD_ALT, MOD_CONTROL, MOD_SHIFT and MOD_WIN flags.
			int virtualKeyCode = KeyInterop.VirtualKeyFromKey(Key);
			_isRegister = RegisterHotKey(IntPtr.Zero, Id, (uint)KeyModifiers, (uint)virtualKeyCode);

			if (_isRegister)
			{
				if (_dictHotKeyToCalBackProc == null)
				{
					_dictHotKeyToCalBackProc = new Dictionary<int, HotKey>();
					ComponentDispatcher.ThreadFilterMessage += ComponentDispatcherThreadFilterMessage;
				}

				// Dictionary.Add throws if another registered instance already uses this Id.
				_dictHotKeyToCalBackProc.Add(Id, this);
			}

			return _isRegister;
		}

		public void Unregister()
		{
			HotKey hotKey;
			// Acts only when this Id is in the dictionary, so a second call does nothing. The
			// lookup matches by Id, not by instance.
			if (_dictHotKeyToCalBackProc != null && _dictHotKeyToCalBackProc.TryGetValue(Id, out hotKey))
			{
				UnregisterHotKey(IntPtr.Zero, Id);

				_dictHotKeyToCalBackProc.Remove(Id);

                _isRegister = false;
            }
		}
        

		/// <summary>
		/// Skips messages that are already handled. An Id that is not found leaves the message
		/// unhandled for other filters.
		/// </summary>
		private static void ComponentDispatcherThreadFilterMessage(ref MSG msg, ref bool handled)
		{
			if (!handled)
			{
				if (msg.message == WmHotKey)
				{
					HotKey hotKey;

					if (_dictHotKeyToCalBackProc.TryGetValue((int)msg.wParam, out hotKey))
					{
						if (hotKey.Action != null)
						{
							hotKey.Action.Invoke(hotKey);
						}

						handled = true;
					}
				}
			}
		}

		/// <summary>
		/// The _disposed flag makes every Dispose call after the first do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					Unregister();
				}

				_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

    /// <summary>
    /// Bit layout of the HID modifier byte that the second constructor reads: left keys in the low
    /// nibble, right keys in the high nibble.
    /// </summary>
    [Flags]
    public enum ModifierHotKey : byte
    {
        RightGUI = 0x80,
        RightAlt = 0x40,
        RightShift = 0x20,
        RightControl = 0x10,
        LeftGUI = 0x08,
        LeftAlt = 0x04,
        LeftShift = 0x02,
        LeftControl = 0x01,
        None = 0x00
    }
}
