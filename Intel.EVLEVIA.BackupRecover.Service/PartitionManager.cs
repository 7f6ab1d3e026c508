/*
 * Creates and removes NTFS partitions by writing diskpart scripts that target disk 0 and running
 * them as a hidden child process. CreatePartition asks HardDiskInfo which volume to shrink and
 * which letter to use, builds the script with GetCreatePartitionCommand, and returns that letter.
 * DeletePartition uses WMI through GetPreviousPartition to find the volume that starts just before
 * the deleted one, so that diskpart can extend it into the freed space. Both methods need an
 * elevated process and report failure through diskpart's exit code. ExtendPartition is not
 * supported.
 */
namespace Intel.EVLEVIA.BackupRecover.Service
{
    using Intel.EVLEVIA.Utils;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Management;
    using System.Security.Principal;
    using System.Text;

    class PartitionManager : IPartitionManager
    {
        /// <summary>
        /// Creates a partition of the specified size.
        /// </summary>
        /// <param name="partitionSize">Partition size in bytes.</param>
        /// <param name="newPartitionLabelName">Name of the partition.</param>
        /// <returns>Letter for the new partition.</returns>
        public char CreatePartition(long partitionSize, string newPartitionLabelName)
        {
            // Checked before anything touches the disk, because diskpart needs administrator
            // rights; a non-elevated caller gets UnauthorizedAccessException.
            if (!ProcessUtils.IsProcessElevated)
            {
                throw new UnauthorizedAccessException("The user should have admin privilege");
            }

            // A fresh HardDiskInfo supplies DriveToShrink, NewPartitionDriveLetterCandidate and
            // MaxFreeSpaceOnPartition, which drive the checks and the script below.
            var hardDiskInfo = new HardDiskInfo();

            if (null == hardDiskInfo.DriveToShrink)
            {
                throw new InvalidOperationException("The volume cannot be shrunk because the file system does not support it.");
            }

            if (null == hardDiskInfo.NewPartitionDriveLetterCandidate)
            {
                throw new InvalidOperationException("The volume cannot be shrunk because the file system does not support it.");
            }

            char newPartitionLetter = hardDiskInfo.NewPartitionDriveLetterCandidate.Value;
            // The requested size may equal MaxFreeSpaceOnPartition; only a larger request is
            // rejected.
            if (partitionSize > hardDiskInfo.MaxFreeSpaceOnPartition)
            {
                throw new InvalidOperationException("There is no sufficient available free space");
            }

            string items = GetCreatePartitionCommand(newPartitionLetter, hardDiskInfo.DriveToShrink.Value, partitionSize, newPartitionLabelName);

            // The relative path resolves against the process's current directory, which must be
            // writable, and diskpart is given the same relative name below.
            File.WriteAllText(@"createPartition.txt", items);

            var diskPartDisk = new FileInfo(@"createPartition.txt");
            var processStart = new ProcessStartInfo("diskpart", "/s createPartition.txt");
            processStart.RedirectStandardOutput = true;
            processStart.UseShellExecute = false;
            processStart.CreateNoWindow = true;

            var diskPartProcess = new Process();
            diskPartProcess.StartInfo = processStart;
            diskPartProcess.Start();

            // Output is read to the end before WaitForExit, so a full redirected pipe cannot block
            // diskpart while this thread waits for it.
            string standardOutput = diskPartProcess.StandardOutput.ReadToEnd();
            diskPartProcess.WaitForExit();

            int processExitCode = diskPartProcess.ExitCode;
            diskPartProcess.Dispose();

            // A nonzero diskpart exit code is reported in hex; for example, exit code 2 is shown
            // as 0x2.
            if (0 != processExitCode)
            {
                throw new ApplicationException(string.Format("An error occurred while creating the volume: 0x{0:X}", processExitCode));
            }

            File.Delete("createPartition.txt");

            hardDiskInfo = new HardDiskInfo();
            return newPartitionLetter;
        }

        /// <summary>
        /// Deletes a partition on the hard drive.
        /// </summary>
        /// <param name="driverLetter">Drive name.</param>                   
        public void DeletePartition(char driverLetter)
        {
            if (!ProcessUtils.IsProcessElevated)
            {
                throw new UnauthorizedAccessException("The user should have admin privilege");
            }

            // DriveInfo throws ArgumentException for a character that is not a valid drive letter,
            // before any script is built.
            var driveInfo = new DriveInfo(driverLetter.ToString());
            string previousPartitionDriverLetter = null;

            // The lookup runs before the deletion, while WMI still lists the target volume; a null
            // result means the script only deletes.
            previousPartitionDriverLetter = GetPreviousPartition(driverLetter);

            var items = new StringBuilder();
            items.AppendLine("select disk 0");
            items.AppendLine("select volume " + driverLetter);
            items.AppendLine("delete partition");

            // Extending the preceding volume gives the freed space back to it.
            if (null != previousPartitionDriverLetter)
            {
                items.AppendLine("select volume " + previousPartitionDriverLetter);
                items.AppendLine("extend");
            }

            File.WriteAllText(@"DeletePartition.txt", items.ToString());

            var processStart = new ProcessStartInfo("diskpart", "/s DeletePartition.txt");
            processStart.RedirectStandardOutput = true;
            processStart.UseShellExecute = false;
            processStart.CreateNoWindow = true;

            var diskPartProcess = new Process();
            diskPartProcess.StartInfo = processStart;
            diskPartProcess.Start();

            string standardOutput = diskPartProcess.StandardOutput.ReadToEnd();
            diskPartProcess.WaitForExit();

            int processExitCode = diskPartProcess.ExitCode;
            diskPartProcess.Dispose();

            if (0 != processExitCode)
            {
                throw new ApplicationException(string.Format("An error occurred while creating the volume: 0x{0:X}", processExitCode));
            }

            File.Delete("DeletePartition.txt");
        }

        /// <summary>
        /// Extending a partition is not supported.
        /// </summary>
        /// <param name="size">Extend size.</param>
        /// <exception cref="NotSupportedException"></exception>
        public void ExtendPartition(int size)
        {
            throw new NotSupportedException("Extending a partition is not supported.");
        }

        private static string GetCreatePartitionCommand(char driveLetter, char driveToShrink, long partitionSize, string newPartitionLabelName)
        {
            // A null label becomes an empty one; quotes, CR and LF are removed so the label cannot
            // close the quoted value or start a new script line.
            string safeLabelName = (newPartitionLabelName ?? string.Empty).Replace("\"", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);

            var commands = new StringBuilder();
            commands.AppendLine("select disk 0");
            commands.Append("select volume ");
            commands.AppendLine(driveToShrink.ToString());
            commands.Append("shrink desired=");
            // diskpart takes the shrink amount in megabytes, and integer division rounds down; for
            // example, 5,000,000 bytes gives 4.
            commands.AppendLine((partitionSize / (1024 * 1024)).ToString());
            // noerr keeps the script running if the extended partition cannot be created, for
            // example when one already exists; the logical partition is then made inside it.
            commands.AppendLine("create partition extend noerr");
            commands.AppendLine("create partition logical");
            commands.Append("format fs=ntfs label=\"");
            commands.Append(safeLabelName);
            commands.AppendLine("\"");
            commands.Append("assign letter=");
            commands.AppendLine(driveLetter.ToString());
            return commands.ToString();
        }

        private static string GetPreviousPartition(char driverLetter)
        {
            string query = "select * from win32_LogicalDisk ";
            string resultDriveLetter = null;

            try
            {
                // Maps the upper-cased first character of each logical disk's Caption to the
                // StartingAddress of its partition, reached through Win32_LogicalDiskToPartition.
                var dict = new System.Collections.Generic.Dictionary<char, ulong>();
                var query2 = new ManagementObjectSearcher(query);
                foreach (ManagementObject mo in query2.Get())
                {
                    var driveLetter = (string)mo["Caption"];
                    foreach (ManagementObject mo2 in mo.GetRelationships("Win32_LogicalDiskToPartition"))
                    {
                        // Add throws on a repeated letter, and the catch below turns that into a
                        // null result.
                        dict.Add(driveLetter.ToUpper()[0], (ulong)mo2["StartingAddress"]);
                    }
                }

                // The keys are upper case, the letter CreatePartition returns is lower case.
                driverLetter = char.ToUpper(driverLetter);
                ulong currentDriveStartPartitionAddress = 0;
                if (true == dict.ContainsKey(driverLetter))
                {
                    currentDriveStartPartitionAddress = dict[driverLetter];
                }
                else
                {
                    throw new DriveNotFoundException(string.Format("Drive {0} could not be found.", driverLetter));
                }

                ulong previousDriveStartPartitionAddress = 0;
                foreach (System.Collections.Generic.KeyValuePair<char, ulong> pair in dict)
                {
                    // Keeps the highest start address below the target's. For example, with target
                    // E at 900,000,000, C at 1,048,576 and D at 500,000,000, the result is D;
                    // because the search starts from 0, a partition at address 0 is never chosen.
                    if ((pair.Value < currentDriveStartPartitionAddress) && (pair.Value > previousDriveStartPartitionAddress))
                    {
                        previousDriveStartPartitionAddress = pair.Value;
                        resultDriveLetter = pair.Key.ToString();
                    }
                }

                return resultDriveLetter;
            }
            catch
            {
                // Any failure, including the DriveNotFoundException above, yields null, and
                // DeletePartition then deletes without extending.
                return null;
            }

        }
    }
}
