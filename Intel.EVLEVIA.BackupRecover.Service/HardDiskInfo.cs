/*
 * Scans the machine's drives once, at construction, to size a new backup partition and pick a
 * letter for it. Totals count only ready fixed drives, and the shrink candidate is the NTFS drive
 * with the most free space. The available letters are those that no drive uses.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Intel.EVLEVIA.BackupRecover.Service
{
    public class HardDiskInfo
    {
        public double TotalSize { get; private set; }

        public double FreeSpace { get; private set; }

        public double MaxFreeSpaceOnPartition { get; private set; }

        public char? DriveToShrink { get; private set; }

        public List<char> AvailableDriveLetters { get; private set; }
        
        public char? NewPartitionDriveLetterCandidate
        {
            get
            {
                // Letters stay in alphabetical order, so this is the lowest unused letter.
                return AvailableDriveLetters == null ? (char?)null : AvailableDriveLetters.First();
            }
        }

        public HardDiskInfo()
        {
            var drives = new List<char>();
            for (var c = System.Convert.ToInt16('a'); c < System.Convert.ToInt16('z'); c++)
            {
                drives.Add((char)c);
            }

            TotalSize = 0;
            FreeSpace = 0;
            // Starting at -1 lets a drive with zero free space still qualify.
            var tempMax = (long)-1;
            MaxFreeSpaceOnPartition = 0;

            foreach (var di in DriveInfo.GetDrives())
            {
                if (di.IsReady && di.DriveType == DriveType.Fixed)
                {
                    // Because the test is >=, a later drive wins a tie.
                    if (di.DriveFormat.ToUpper().Equals("NTFS") && di.TotalFreeSpace >= tempMax)
                    {
                        tempMax = di.TotalFreeSpace;
                        DriveToShrink = di.Name.ToLower()[0];
                        MaxFreeSpaceOnPartition = di.TotalFreeSpace;
                    }

                    TotalSize += di.TotalSize;
                    FreeSpace += di.TotalFreeSpace;
                }

                // A letter is removed for every drive, whether or not it is ready.
                drives.Remove(di.Name.ToLower()[0]);
            }

            AvailableDriveLetters = drives;
        }
    }
}
