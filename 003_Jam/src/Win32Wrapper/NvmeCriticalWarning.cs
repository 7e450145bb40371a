/*
 * Wraps one status byte and reads single bits of it as named flags. Equality, hashing and both
 * operators compare only that byte.
 */
using System;

namespace Jam.Win32Wrapper
{
    public struct NvmeCriticalWarning : IEquatable<NvmeCriticalWarning>
    {

        private readonly byte _NvmeCriticalWarning;

        public bool AvailableSpaceLow => GetBit(0);

        /// <summary>
        /// True for any nonzero byte, including bits 5 to 7, which no named flag reads.
        /// </summary>
        public bool HasCriticalWarning => _NvmeCriticalWarning != 0;

        public bool ReadOnly => GetBit(3);

        public bool ReliabilityDegraded => GetBit(2);

        public bool TemperatureThreshold => GetBit(1);

        public bool VolatileMemoryBackupDeviceFailed => GetBit(4);

        /// <summary>
        /// Example: bitPos 3 gives mask 8, so a byte of 0b1000 makes ReadOnly true.
        /// </summary>
        private bool GetBit(int bitPos) => (_NvmeCriticalWarning & (1 << bitPos)) != 0;

        public bool Equals(NvmeCriticalWarning other) => _NvmeCriticalWarning == other._NvmeCriticalWarning;

        public override bool Equals(object obj) => obj is NvmeCriticalWarning nvmeCriticalWarning && Equals(nvmeCriticalWarning);

        public override int GetHashCode() => _NvmeCriticalWarning.GetHashCode();

        /// <summary>
        /// Prints binary without leading zeros, so a byte of 5 gives "101".
        /// </summary>
        public override string ToString() => Convert.ToString(_NvmeCriticalWarning, 2);

        public static bool operator ==(NvmeCriticalWarning left, NvmeCriticalWarning right) => left.Equals(right);

        public static bool operator !=(NvmeCriticalWarning left, NvmeCriticalWarning right) => !left.Equals(right);

    }

}
