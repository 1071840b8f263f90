/*
 * Copies the BFE service key, with its values and subkeys, from HKLM into a Unicode .reg file in
 * the temp folder, and writes such a file back into HKLM. BackupBfeKey walks the key tree through
 * WriteKey, which turns each value into bytes with ToBytes. RestoreBfeKey reads the file line by
 * line, opening a key at each bracketed header and decoding value lines with ValueLine and
 * FromBytes. ToBytes and FromBytes are paired, so a value keeps its kind and data across a round
 * trip. Both public methods turn any exception into their return value.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BaseFilterEngineFix
{
    /// <summary>
    /// Saves the BFE service key to a .reg file that a user can also import by hand, and restores
    /// it. Every value is written as hex(kind):bytes, so each kind keeps its exact data.
    /// </summary>
    public static class RegistryBackup
    {
        const string BfeKeyPath = @"System\CurrentControlSet\Services\BFE";
        /// <summary>
        /// Group 2 is the quoted name with its backslash escapes still in, or empty for @; group 3
        /// is the kind in lowercase hex; group 4 the comma-separated bytes, as in
        /// "Start"=hex(4):02,00,00,00.
        /// </summary>
        static readonly Regex ValueLine = new Regex(@"^(@|""((?:[^""\\]|\\.)*)"")=hex\(([0-9a-f]+)\):(.*)$");

        /// <returns>The file the key was saved to, or an empty string when nothing was saved.</returns>
        public static string BackupBfeKey()
        {
            // Any exception, such as lacking access or a failed write, gives the same empty result
            // as a missing key.
            try
            {
                using (var bfeKey = Registry.LocalMachine.OpenSubKey(BfeKeyPath))
                {
                    if (bfeKey == null)
                        return string.Empty;

                    // Milliseconds in the name keep two backups made within one second apart.
                    var fileName = Path.Combine(Path.GetTempPath(), "BFE-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".reg");
                    using (var writer = new StreamWriter(fileName, false, Encoding.Unicode))
                    {
                        writer.WriteLine("Windows Registry Editor Version 5.00");
                        WriteKey(writer, bfeKey);
                    }
                    return fileName;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Values in the key that are absent from the file are left untouched, and a failure midway
        /// keeps what was already written.
        /// </summary>
        public static bool RestoreBfeKey(string fileName)
        {
            try
            {
                RegistryKey key = null;
                foreach (var line in File.ReadAllLines(fileName, Encoding.Unicode))
                {
                    var match = ValueLine.Match(line);
                    if (line.StartsWith("["))
                    {
                        key?.Close();
                        // For [HKEY_LOCAL_MACHINE\System\CurrentControlSet\Services\BFE] this cuts
                        // up to the first backslash and drops the bracket, leaving a path that is
                        // always opened under HKLM and created if missing.
                        key = Registry.LocalMachine.CreateSubKey(line.Substring(line.IndexOf('\\') + 1).TrimEnd(']'));
                    }
                    else if (match.Success)
                    {
                        // The hex kind maps straight to the enum, so hex(b) becomes 11, QWord.
                        var kind = (RegistryValueKind)Convert.ToInt32(match.Groups[3].Value, 16);
                        var bytes = match.Groups[4].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray();
                        // The replace undoes WriteKey's escaping; a default value leaves group 2
                        // empty, giving the empty name.
                        key.SetValue(Regex.Replace(match.Groups[2].Value, @"\\(.)", "$1"), FromBytes(kind, bytes), kind);
                    }
                }
                key?.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void WriteKey(TextWriter writer, RegistryKey key)
        {
            writer.WriteLine();
            writer.WriteLine("[" + key.Name + "]");
            foreach (var name in key.GetValueNames())
            {
                var kind = key.GetValueKind(name);
                // Reading without expansion keeps %SystemRoot% literal, so restoring writes back
                // the original text.
                var bytes = ToBytes(kind, key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames));
                // Backslashes are doubled before quotes are escaped, so the backslash added before
                // a quote is not doubled again; bytes {2,0,0,0} print as 02,00,00,00.
                writer.WriteLine("{0}=hex({1:x}):{2}",
                    name.Length == 0 ? "@" : "\"" + name.Replace(@"\", @"\\").Replace("\"", "\\\"") + "\"",
                    (int)kind, BitConverter.ToString(bytes).Replace('-', ',').ToLowerInvariant());
            }

            // Each subkey follows its parent's values with its own header, depth first.
            foreach (var subKeyName in key.GetSubKeyNames())
                using (var subKey = key.OpenSubKey(subKeyName))
                    WriteKey(writer, subKey);
        }

        private static byte[] ToBytes(RegistryValueKind kind, object value)
        {
            switch (kind)
            {
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    // One NUL terminator is added; FromBytes trims trailing NULs back off.
                    return Encoding.Unicode.GetBytes(value + "\0");
                case RegistryValueKind.MultiString:
                    // Each string ends in NUL and the list in one more, so {"a","b"} becomes
                    // a\0b\0\0; FromBytes drops empty entries when splitting.
                    return Encoding.Unicode.GetBytes(string.Concat(((string[])value).Select(s => s + "\0")) + "\0");
                case RegistryValueKind.DWord:
                    // On a little-endian machine -2 is written as fe,ff,ff,ff.
                    return BitConverter.GetBytes((int)value);
                case RegistryValueKind.QWord:
                    return BitConverter.GetBytes((long)value);
                default:
                    // Binary and other kinds come back from the registry as byte arrays and are
                    // written as they are.
                    return (byte[])value;
            }
        }

        private static object FromBytes(RegistryValueKind kind, byte[] bytes)
        {
            switch (kind)
            {
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    return Encoding.Unicode.GetString(bytes).TrimEnd('\0');
                case RegistryValueKind.MultiString:
                    return Encoding.Unicode.GetString(bytes).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                case RegistryValueKind.DWord:
                    return BitConverter.ToInt32(bytes, 0);
                case RegistryValueKind.QWord:
                    return BitConverter.ToInt64(bytes, 0);
                default:
                    return bytes;
            }
        }
    }
}
