using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace Evbetix.ClientAgent
{
    /// <summary>
    /// A part of the client machine that the agent's operations work on.
    /// </summary>
    public abstract class ClientComponent
    {
        protected static ILog logger = LogManager.Instance.GetLogger();

        public abstract string ComponentName { get; }

        /// <summary>
        /// A request is genuine when the client process that sent it is running and the verification code is
        /// the checksum of the file it names: the first 8 bytes of the file's MD5 hash, read as a big-endian number.
        /// </summary>
        public bool Verify(string filePath, int b1ClientProcessID, UInt64 verificationCode, char separator)
        {
            string fileName = filePath.Substring(filePath.LastIndexOf(separator) + 1);
            try
            {
                using (Process.GetProcessById(b1ClientProcessID))
                {
                }
            }
            catch (ArgumentException)
            {
                logger.Warn(string.Format("Verify {0}: the client process {1} is not running.", fileName, b1ClientProcessID));
                return false;
            }

            if (!File.Exists(filePath))
            {
                logger.Warn(string.Format("Verify {0}: the file does not exist.", fileName));
                return false;
            }

            if (GetVerificationCode(filePath) != verificationCode)
            {
                logger.Warn(string.Format("Verify {0}: the verification code does not match.", fileName));
                return false;
            }
            return true;
        }

        public static UInt64 GetVerificationCode(string filePath)
        {
            byte[] hash;
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(filePath))
            {
                hash = md5.ComputeHash(stream);
            }

            UInt64 code = 0;
            for (int i = 0; i < 8; i++)
            {
                code = (code << 8) | hash[i];
            }
            return code;
        }

        /// <summary>
        /// Runs the program, waits for it and returns its exit code; -1 when it cannot be started.
        /// </summary>
        protected static int RunProgram(string path, string arguments)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(path, arguments ?? string.Empty);
                startInfo.UseShellExecute = false;
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    logger.Info(string.Format("{0} exited with code {1}.", path, process.ExitCode));
                    return process.ExitCode;
                }
            }
            catch (Exception e)
            {
                logger.Error(string.Format("Failed to run {0}: {1}", path, e.Message));
                return -1;
            }
        }

        protected static void WriteFile(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }
    }
}
