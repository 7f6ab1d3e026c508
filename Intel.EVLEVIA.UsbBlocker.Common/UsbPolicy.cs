/*
 * Holds one flag for each blockable USB class and compares policies by those three flags alone, so
 * policies with the same flags are equal and hash alike.
 */
using System;
using System.Xml.Serialization;

namespace Intel.EVLEVIA.UsbBlocker.Common
{
    /// <summary>
    /// Which USB device classes are blocked. A new policy blocks nothing.
    /// </summary>
    public class UsbPolicy : IEquatable<UsbPolicy>
    {
        public UsbPolicy()
        {
        }

        /// <summary>
        /// True when no class is blocked.
        /// </summary>
        [XmlIgnore]
        public bool None
        {
            // Read-only and derived, so it is marked XmlIgnore and left out of the serialized
            // data.
            get { return !MassStorage && !Audio && !Video; }
        }

        public bool MassStorage { get; set; }

        public bool Audio { get; set; }

        public bool Video { get; set; }

        public bool Equals(UsbPolicy other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            return MassStorage == other.MassStorage && Audio == other.Audio && Video == other.Video;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a UsbPolicy becomes null through "as" and compares unequal.
            return Equals(obj as UsbPolicy);
        }

        public override int GetHashCode()
        {
            // Packs the flags into bits, so each of the eight combinations gets its own hash from
            // 0 to 7; for example, MassStorage plus Video gives 1 | 4 = 5.
            return (MassStorage ? 1 : 0) | (Audio ? 2 : 0) | (Video ? 4 : 0);
        }
    }
}
