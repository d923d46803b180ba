/*
 * Appends diagnostic lines to one log file in the user's roaming AppData folder, with helpers that
 * format MSR, mailbox and SMBus accesses as hex. The singleton's constructor creates the folder
 * and writes a session header line. Every helper builds a string and passes it to WriteLine, which
 * takes a lock and appends one line per call.
 */
using System;
using System.IO;

namespace Z590Lib.Models
{
    public class LogFunc
    {
        private static readonly Lazy<LogFunc> _logInstance = new Lazy<LogFunc>(() => new LogFunc());
        private string _logPath;
        public static LogFunc Instance => _logInstance.Value;
        private readonly object _logLock = new object();
        private LogFunc()
        {
            string location = Environment.ExpandEnvironmentVariables(@"%AppData%\JALNOVEX\ELeetX1\");
            if (!Directory.Exists(location))
            {
                Directory.CreateDirectory(location);
            }

            // The header is written with isLog false, so it gets no time prefix.
            _logPath = location + "log.txt";
            string info = DateTime.Now.ToString("**** dd-MM-yyyy HH:mm:ss ****");
            WriteLine(info, false);
        }

        public void WriteLine(string info, bool isLog = true)
        {
            string log = info;
            if (isLog)
            {
                log = DateTime.Now.ToString("HH:mm:ss") + "> ";
                log += info;
            }

            // The lock serializes appends from different threads in this process; each call opens,
            // appends to and closes the file.
            lock (_logLock)
            {
                // IO errors, such as the file being held open elsewhere, are swallowed so logging
                // never throws; that line is simply lost.
                try
                {
                    using (StreamWriter fs = new StreamWriter(_logPath, true))
                    {
                        fs.WriteLine(log);
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        public void LogMSR(uint reg, uint eax, uint edx)
        {
            string buildString = msr(reg, eax, edx);
            WriteLine(buildString);
        }

        public void LogMSR(uint reg, uint eax, uint edx, ulong threadAffinityMask)
        {
            string buildString = msr(reg, eax, edx);
            // The affinity mask is appended as a full 16 hex digits.
            buildString += ", threadMask=0x" + threadAffinityMask.ToString("X16");
            WriteLine(buildString);
        }

        private string msr(uint reg, uint eax, uint edx)
        {
            // edx supplies the high 32 bits and eax the low: edx 0x1 with eax 0x2 logs as
            // 0x0000000100000002.
            ulong value = (ulong)edx << 32 | eax;

            // X4 is a minimum width; registers above 0xFFFF print with more digits.
            return "MSR: " + "0x" + reg.ToString("X4") + ": 0x" + value.ToString("X16");
        }

        public void LogMailbox(byte byCommand, byte byParam1, byte byParam2, uint uiData)
        {
            string buildString = mailbox(byCommand, byParam1, byParam2, uiData);
            WriteLine(buildString);
        }

        public void LogMailbox(byte byCommand, byte byParam1, byte byParam2, uint uiData, ulong threadAffinityMask)
        {
            string buildString = mailbox(byCommand, byParam1, byParam2, uiData);
            buildString += ", threadMask=0x" + threadAffinityMask.ToString("X16");
            WriteLine(buildString);
        }

        private string mailbox(byte byCommand, byte byParam1, byte byParam2, uint uiData)
        {

            return "Mailbox: " + "0x" + byCommand.ToString("X2") + ", " + "0x" + byParam1.ToString("X2") + ", " + "0x" + byParam2.ToString("X2") + ": 0x" + uiData.ToString("X8");
        }

        /// <summary>
        /// data must hold at least one byte, since data[0] is read before the loop; the bytes are
        /// joined as 0xNN separated by commas.
        /// </summary>
        public void LogSMBus(byte address, byte command, byte[] data)
        {
            string buildString = smbus(address, command);
            buildString += ": 0x" + data[0].ToString("X2");
            for (int i = 1; i < data.Length; ++i)
            {
                buildString += ", 0x" + data[i].ToString("X2");
            }
            WriteLine(buildString);
        }

        public void LogSMBus(byte address, byte command, byte data)
        {
            string buildString = smbus(address, command);
            buildString += ": 0x" + data.ToString("X2");
            WriteLine(buildString);
        }

        public void LogSMBus(byte address, byte command, ushort data)
        {
            string buildString = smbus(address, command);
            buildString += ": 0x" + data.ToString("X4");
            WriteLine(buildString);
        }

        private string smbus(byte address, byte command)
        {

            return "SMBus: " + "0x" + address.ToString("X2") + ", " + "0x" + command.ToString("X2");
        }
    }
}
