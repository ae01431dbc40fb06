using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ElveTec.Library
{
    /// <summary>
    /// A shell-style file operation on path lists (each path ends in '\0', the list in another
    /// '\0'), carried out with System.IO. Moves are copies followed by deletes, as the shell reports
    /// them across folders, so watchers see a delete and a create.
    /// </summary>
    public sealed class ShellFileOperation
    {
        public enum FileOperations
        {
            FO_MOVE = 1,
            FO_COPY = 2,
            FO_DELETE = 3,
            FO_RENAME = 4
        }

        [Flags]
        public enum FileOperationFlags
        {
            FOF_MULTIDESTFILES = 0x01,
            FOF_SILENT = 0x04,
            FOF_RENAMEONCOLLISION = 0x08,
            FOF_WANTMAPPINGHANDLE = 0x20
        }

        public FileOperations Operation;
        public FileOperationFlags OperationFlags;
        public string ProgressTitle;
        public string Source;
        public string Destination;

        /// <summary>
        /// With FOF_WANTMAPPINGHANDLE, maps each planned destination renamed on collision to the
        /// path actually used; null otherwise.
        /// </summary>
        public Dictionary<string, string> Renamed;

        public static string StringArrayToMultiString(IEnumerable<string> Strings)
        {
            string result = string.Empty;
            foreach (string s in Strings)
            {
                result += s + '\0';
            }
            return result + '\0';
        }

        private static string[] Split(string MultiString)
        {
            return (MultiString ?? string.Empty).Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void DoOperation()
        {
            string[] sources = Split(Source);
            string[] destinations = Split(Destination);
            Renamed = (OperationFlags & FileOperationFlags.FOF_WANTMAPPINGHANDLE) != 0 ? new Dictionary<string, string>() : null;

            for (int i = 0; i < sources.Length; i++)
            {
                string source = sources[i];
                switch (Operation)
                {
                    case FileOperations.FO_DELETE:
                        if (Directory.Exists(source))
                            Directory.Delete(source, true);
                        else
                            File.Delete(source);
                        break;

                    case FileOperations.FO_RENAME:
                        if (Directory.Exists(source))
                            Directory.Move(source, destinations[0]);
                        else
                            File.Move(source, destinations[0]);
                        break;

                    default:
                        // Each source goes into the one destination folder, or with
                        // FOF_MULTIDESTFILES to the destination at its own position.
                        string target = (OperationFlags & FileOperationFlags.FOF_MULTIDESTFILES) != 0
                            ? destinations[i]
                            : Path.Combine(destinations[0], Path.GetFileName(source));

                        if ((OperationFlags & FileOperationFlags.FOF_RENAMEONCOLLISION) != 0 && Exists(target))
                        {
                            string free = FreeName(target);
                            if (Renamed != null)
                                Renamed.Add(target, free);
                            target = free;
                        }

                        // As the shell does, nothing is moved onto itself or copied into itself.
                        if ((target + Path.DirectorySeparatorChar).StartsWith(source + Path.DirectorySeparatorChar))
                            continue;

                        Transfer(source, target, Operation == FileOperations.FO_MOVE);
                        break;
                }
            }

            // The shell returns once its progress has finished; this short pause lets file system
            // watchers report the changes before the caller goes on.
            Thread.Sleep(250);
        }

        private static bool Exists(string PathName)
        {
            return File.Exists(PathName) || Directory.Exists(PathName);
        }

        /// <summary>
        /// "name - Copy.ext", then "name - Copy (2).ext" and so on.
        /// </summary>
        private static string FreeName(string Target)
        {
            string folder = Path.GetDirectoryName(Target);
            string extension = Directory.Exists(Target) ? string.Empty : Path.GetExtension(Target);
            string name = Path.GetFileName(Target);
            name = name.Substring(0, name.Length - extension.Length);

            string candidate = Path.Combine(folder, name + " - Copy" + extension);
            for (int n = 2; Exists(candidate); n++)
            {
                candidate = Path.Combine(folder, string.Format("{0} - Copy ({1}){2}", name, n, extension));
            }
            return candidate;
        }

        /// <summary>
        /// Copies (and for a move then deletes) a file or a folder with its content; an existing
        /// file at the target is replaced and an existing folder merged.
        /// </summary>
        private static void Transfer(string Source, string Target, bool Move)
        {
            if (Directory.Exists(Source))
            {
                Directory.CreateDirectory(Target);
                foreach (string entry in Directory.GetFileSystemEntries(Source))
                {
                    Transfer(entry, Path.Combine(Target, Path.GetFileName(entry)), Move);
                }
                if (Move)
                    Directory.Delete(Source);
            }
            else
            {
                if (File.Exists(Target))
                    File.Delete(Target);
                File.Copy(Source, Target);
                if (Move)
                    File.Delete(Source);
            }
        }
    }
}
