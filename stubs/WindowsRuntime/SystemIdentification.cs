// Stand-in for the WinRT calls that LicensingEngine.SystemIdentifierGetter makes
// (Windows.System.Profile.SystemIdentification, Windows.Security.Cryptography.CryptographicBuffer,
// Windows.Storage.Streams.IBuffer), which .NET Framework 4.8 does not have. Only the called members.
// The system id is a SHA-256 of this machine's own id (the registry's MachineGuid on Windows,
// /etc/machine-id elsewhere), so it is stable per machine.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
        /// <summary>
        /// In the real API ToArray is an extension method, not a member of IBuffer.
        /// </summary>
        byte[] ToArray();
    }

    internal class ByteBuffer : IBuffer
    {
        private readonly byte[] _Data;
        public ByteBuffer(byte[] data) { _Data = data; }
        public uint Length => (uint)_Data.Length;
        public byte[] ToArray() => (byte[])_Data.Clone();
    }
}

namespace Windows.System.Profile
{
    using Windows.Storage.Streams;

    public enum SystemIdentificationSource
    {
        None = 0,
        Tpm = 1,
        Uefi = 2,
        Registry = 3,
    }

    public class SystemIdentificationInfo
    {
        internal SystemIdentificationInfo(IBuffer id, SystemIdentificationSource source)
        {
            Id = id;
            Source = source;
        }

        public IBuffer Id { get; }
        public SystemIdentificationSource Source { get; }
    }

    public static class SystemIdentification
    {
        private static readonly string[] MachineIdFiles = { "/etc/machine-id", "/var/lib/dbus/machine-id" };

        public static SystemIdentificationInfo GetSystemIdForPublisher()
        {
            var machineId = ReadMachineId();
            if (string.IsNullOrEmpty(machineId))
                return new SystemIdentificationInfo(new ByteBuffer(new byte[0]), SystemIdentificationSource.None);
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(machineId));
                // The real id also depends on the calling app's publisher; this one is the same
                // for every caller on a machine and reports the source Registry even when read
                // from a machine-id file.
                return new SystemIdentificationInfo(new ByteBuffer(hash), SystemIdentificationSource.Registry);
            }
        }

        private static string ReadMachineId()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                    .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    return key?.GetValue("MachineGuid") as string;
            }
            var file = MachineIdFiles.FirstOrDefault(File.Exists);
            return file == null ? null : File.ReadAllText(file).Trim();
        }
    }
}

namespace Windows.Security.Cryptography
{
    using Windows.Storage.Streams;

    public static class CryptographicBuffer
    {
        public static string EncodeToHexString(IBuffer buffer)
        {
            var sb = new StringBuilder();
            foreach (var b in buffer.ToArray())
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
