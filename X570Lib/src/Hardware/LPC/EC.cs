/*
 * Reads sensor values and registers from an embedded controller through raw I/O port access, and
 * reads and writes a separate 32-bit register space through ports 0xcd8/0xcdc. Every port sequence
 * runs inside a named, machine-wide mutex: WaitEcMutex takes it and ReleaseEcMutex gives it back.
 * Other processes that use the same mutex name therefore do not interleave with these sequences.
 * Byte registers are reached by writing selector/value pairs to ports 0x4e/0x4f before the data
 * access, and 16-bit readings are built from two byte reads. The firmware version bytes are read
 * once, in the constructor.
 */
using MyNetLibrary.WinRing0;
using System;
using System.Security.AccessControl;
using System.Threading;
using Z590Lib.Hardware;

namespace X570Lib.Hardware.LPC {

    public class EC : ISuperIO
	{
		private readonly byte _address;

		private const int VoltageCount = 22;
		private const int TemperatureCount = 8;
		private const int FanCount = 8;

		/// <summary>
		/// Created on the first WaitEcMutex call and shared by every instance and static method of
		/// the class. It stays null if it can be neither created nor opened.
		/// </summary>
		private static Mutex _ecMutex;
		public EC(byte slaveAddress) {
			_address = slaveAddress;

			initialVersion();
		}
		/// <summary>
		/// Returns true when the caller may touch the ports and false on a timeout. If no mutex
		/// could be obtained, it returns true without locking, so port access goes ahead unguarded.
		/// An abandoned mutex counts as acquired, because WaitOne still gives ownership to this
		/// thread when it throws AbandonedMutexException.
		/// </summary>
		public static bool WaitEcMutex(int millisecondsTimeout) {
			if (_ecMutex == null)
			{
				const string mutexName = "Global\\Access_EC";

				try {
					_ecMutex = new Mutex(false, mutexName);
				} catch (UnauthorizedAccessException) {
					// Creating a Global\ object can be refused to a process without the needed
					// rights. In that case an existing mutex is opened with Synchronize rights
					// only, and any failure leaves _ecMutex null.
					try {
						_ecMutex = Mutex.OpenExisting(mutexName, MutexRights.Synchronize);
					} catch { }
				}
				if (_ecMutex == null) {
					return true;
				}
			}
			try {
				return _ecMutex.WaitOne(millisecondsTimeout, false);
			} catch (AbandonedMutexException) {
				return true;
			} catch (InvalidOperationException) {
				return false;
			}
		}

		/// <summary>
		/// Call this only after WaitEcMutex returned true, and on the same thread, because
		/// Mutex.ReleaseMutex throws if the thread does not own the mutex.
		/// </summary>
		public static void ReleaseEcMutex() {
			if (_ecMutex == null) {
				return;
			}
			_ecMutex.ReleaseMutex();
		}

		/// <summary>
		/// Runs the same port sequence as Read with page fixed at 0xc4, so ReadEcMem(i) returns the
		/// same as Read(0xc4, i). A lock timeout returns 0, which callers cannot tell apart from a
		/// register that holds 0.
		/// </summary>
		public static byte ReadEcMem(byte index)
		{
			byte result = 0;

			if (!WaitEcMutex(100))
			{
				return result;
			}

			// Each pair writes a selector to 0x4e and its value to 0x4f: selector 0x11 gets 0xc4
			// and selector 0x10 gets the index. Selecting 0x12 last makes the next 0x4f access
			// reach the data.
			Ring0.WriteIoPortByte(0x4eu, 0x2e);
			Ring0.WriteIoPortByte(0x4fu, 0x11);
			Ring0.WriteIoPortByte(0x4eu, 0x2f);
			Ring0.WriteIoPortByte(0x4fu, 0xc4);
			Ring0.WriteIoPortByte(0x4eu, 0x2e);
			Ring0.WriteIoPortByte(0x4fu, 0x10);
			Ring0.WriteIoPortByte(0x4eu, 0x2f);
			Ring0.WriteIoPortByte(0x4fu, index);
			Ring0.WriteIoPortByte(0x4eu, 0x2e);
			Ring0.WriteIoPortByte(0x4fu, 0x12);
			Ring0.WriteIoPortByte(0x4eu, 0x2f);
			result = Ring0.ReadIoPortByte(0x4fu);

			ReleaseEcMutex();

			return result;
		}

		/// <summary>
		/// If the lock times out, the write is dropped and the caller gets no signal.
		/// </summary>
		public void WriteEcMem(byte index, byte data) {
			if (!WaitEcMutex(100))
			{
				return;
			}

			Ring0.WriteIoPortByte(0x4eu, 0x2e);
			Ring0.WriteIoPortByte(0x4fu, 0x11);
			Ring0.WriteIoPortByte(0x4eu, 0x2f);
			Ring0.WriteIoPortByte(0x4fu, 0xc4);
			Ring0.WriteIoPortByte(0x4eu, 0x2e);
			Ring0.WriteIoPortByte(0x4fu, 0x10);
			Ring0.WriteIoPortByte(0x4eu, 0x2f);
			Ring0.WriteIoPortByte(0x4fu, index);
			Ring0.WriteIoPortByte(0x4eu, 0x2e);
			Ring0.WriteIoPortByte(0x4fu, 0x12);
			Ring0.WriteIoPortByte(0x4eu, 0x2f);
			Ring0.WriteIoPortByte(0x4fu, data);

			ReleaseEcMutex();
		}

		/// <summary>
		/// Writing 0x800000b8 to 0xcd8 selects the slot that receives index through 0xcdc. Writing
		/// 0x800000bc then selects the slot whose value is read back through 0xcdc. A lock timeout
		/// returns 0.
		/// </summary>
		public static uint SMN_Read(uint index)
		{
			uint result = 0;

			if (!WaitEcMutex(100))
			{
				return result;
			}
			Ring0.WriteIoPortDWORD(0xcd8, 0x800000b8);
			Ring0.WriteIoPortDWORD(0xcdc, index);
			Ring0.WriteIoPortDWORD(0xcd8, 0x800000bc);
			result = Ring0.ReadIoPortDWORD(0xcdc);

			ReleaseEcMutex();

			return result;
		}

		/// <summary>
		/// Uses the same selection sequence as SMN_Read but ends by writing data. The write is
		/// dropped silently on a lock timeout.
		/// </summary>
		public static void SMN_Write(uint index, uint data) {
			if (!WaitEcMutex(100))
			{
				return;
			}

			Ring0.WriteIoPortDWORD(0xcd8, 0x800000b8);
			Ring0.WriteIoPortDWORD(0xcdc, index);
			Ring0.WriteIoPortDWORD(0xcd8, 0x800000bc);
			Ring0.WriteIoPortDWORD(0xcdc, data);

			ReleaseEcMutex();
		}

		/// <summary>
		/// Takes bits 21 and up of the register at 0x59800, divides by 8 with truncation, and
		/// subtracts 49 when bits 16–17 are both set or bit 19 is set. For example, x = 0x0C800000
		/// gives 100 / 8 = 12 with no subtraction.
		/// </summary>
		public int GetCpuTemp() {
			var x = SMN_Read(0x59800);
			uint temp = x >> 21;
			temp /= 8;
			var val = (x >> 16) & 3;
			var val2 = (x >> 19) & 1;
			if (val != 3 && val2 == 0) {
				return (int)temp;
			} else {
				return (int)temp - 49;
			}
		}

		/// <summary>
		/// Combines the byte at 0x51 + 2·index (high) with the byte at 0x50 + 2·index (low). Index
		/// 6 reads 0x5D and 0x5C. Any index of 22 or more returns 0.
		/// </summary>
		public int GetVoltage(int index)
		{
			if (index >= VoltageCount)
			{
				return 0;
			}
			byte temp = 0;
			temp = ReadEcMem((byte)(0x51 + index * 2));
			ushort result = (ushort)(temp << 8);
			temp = ReadEcMem((byte)(0x50 + index * 2));
			return result | temp;
		}

		/// <summary>
		/// Index 0 comes from GetCpuTemp. Every other index returns the raw byte at 0x7d + index,
		/// so index 7 reads 0x84.
		/// </summary>
		public int GetTemperature(int index)
		{
			if (index >= TemperatureCount)
			{
				return 0;
			}
			int result = 0;
			if (index == 0)
			{
				result = GetCpuTemp();
			}
			else
			{
				result = ReadEcMem((byte)(0x7d + index));
			}
			return result;
		}

		/// <summary>
		/// Reads the high byte at 0xa0 | (2·index + 1) and the low byte at 0xa0 + 2·index. For
		/// indices 0–7 the OR equals an addition, so index 3 reads 0xA7 and 0xA6.
		/// </summary>
		public int GetFan(int index)
		{
			if (index >= FanCount)
			{
				return 0;
			}
			byte temp = 0;
			temp = ReadEcMem((byte)(0xa0 | (index * 2 + 1)));
			ushort result = (ushort)(temp << 8);
			temp = ReadEcMem((byte)(0xa0 + index * 2));
			return result | temp;
		}

		/// <summary>
		/// Returns 0 on a lock timeout.
		/// </summary>
		public byte Read(byte page, byte reg)
		{
			byte result = 0;

			if (!WaitEcMutex(100))
			{
				return result;
			}

			Ring0.WriteIoPortByte(0x4eu, 0x2e);
			Ring0.WriteIoPortByte(0x4fu, 0x11);
			Ring0.WriteIoPortByte(0x4eu, 0x2f);
			Ring0.WriteIoPortByte(0x4fu, page);
			Ring0.WriteIoPortByte(0x4eu, 0x2e);
			Ring0.WriteIoPortByte(0x4fu, 0x10);
			Ring0.WriteIoPortByte(0x4eu, 0x2f);
			Ring0.WriteIoPortByte(0x4fu, reg);
			Ring0.WriteIoPortByte(0x4eu, 0x2e);
			Ring0.WriteIoPortByte(0x4fu, 0x12);
			Ring0.WriteIoPortByte(0x4eu, 0x2f);
			result = Ring0.ReadIoPortByte(0x4fu);

			ReleaseEcMutex();

			return result;
        }

		public void Write(byte page, byte reg, byte data) {
			if (!WaitEcMutex(100))
			{
				return;
			}

			Ring0.WriteIoPortByte(0x4eu, 0x2e);
			Ring0.WriteIoPortByte(0x4fu, 0x11);
			Ring0.WriteIoPortByte(0x4eu, 0x2f);
			Ring0.WriteIoPortByte(0x4fu, page);
			Ring0.WriteIoPortByte(0x4eu, 0x2e);
			Ring0.WriteIoPortByte(0x4fu, 0x10);
			Ring0.WriteIoPortByte(0x4eu, 0x2f);
			Ring0.WriteIoPortByte(0x4fu, reg);
			Ring0.WriteIoPortByte(0x4eu, 0x2e);
			Ring0.WriteIoPortByte(0x4fu, 0x12);
			Ring0.WriteIoPortByte(0x4eu, 0x2f);
			Ring0.WriteIoPortByte(0x4fu, data);

			ReleaseEcMutex();
		}

		public byte MajorVersion { get; private set; }

		public byte MinorVersion { get; private set; }

		/// <summary>
		/// Runs from the constructor. If the lock times out, both properties stay 0.
		/// </summary>
		private void initialVersion()
		{
			MajorVersion = Read(0xc4, 4);
			MinorVersion = Read(0xc4, 5);
		}
	}
}
