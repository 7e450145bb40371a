using System;
using System.Collections;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;

namespace Jam.Win32Wrapper
{
    /// <summary>
    ///     <para>Implementation of NVME_HEALTH_INFO_LOG in nvme.h.</para>
    ///     <para>See this link for more inforamtion: <see href="https://msdn.microsoft.com/en-us/library/windows/hardware/dn338646(v=vs.85).aspx" /></para>
    /// </summary>
    public struct NvmeHealthInfoLog : IEquatable<NvmeHealthInfoLog>
    {

        /// <summary>
        ///     Important warnings, such as SSD reliability. See <see cref="NvmeCriticalWarning" />.
        /// </summary>
        private readonly NvmeCriticalWarning _CriticalWarning;

        /// <summary>
        /// Kept as two raw bytes rather than a ushort so the marshaller adds no alignment padding
        /// at offset 1. A ushort here would be moved to offset 2 and shift every later field by one
        /// byte.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        private readonly byte[] _Temperature;

        /// <summary>
        ///     Normalized percentage (0 to 100%) of remaining spare capacity available.
        /// </summary>
        private readonly byte _AvailableSpare;

        /// <summary>
        ///     Normalized threshold of consumed spare capacity.
        /// </summary>
        private readonly byte _AvailableSpareThreshold;

        /// <summary>
        ///     Percentage (0% - 100%, 125% - 255%) of vendor specified estimated lifetime consumed.
        /// </summary>
        private readonly byte _AvailableSpareUsed;

        /// <summary>
        /// Pads the header to 32 bytes (1 + 2 + 1 + 1 + 1 + 26), so the counters start at offset
        /// 32. Field order and sizes must match the record byte for byte; reordering or resizing
        /// any field misreads everything after it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 26)]
        private readonly byte[] _Reserved0;

        /// <summary>
        /// Each 16-byte counter is passed whole to BigInteger, which reads it least significant
        /// byte first. Values too wide for ulong still decode. For example, first bytes 0x10, 0x27
        /// and the rest zero give 10000.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private readonly byte[] _DataUnitRead;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private readonly byte[] _DataUnitWritten;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private readonly byte[] _HostReadCommands;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private readonly byte[] _HostWrittenCommands;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private readonly byte[] _ControllerBusyTime;

        /// <summary>
        /// Power cycles come before power-on hours in the record; the declaration order must stay
        /// this way.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private readonly byte[] _PowerCycle;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private readonly byte[] _PowerOnHours;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private readonly byte[] _UnsafeShutdowns;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private readonly byte[] _MediaErrors;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private readonly byte[] _ErrorInfoLogEntryCount;

        /// <summary>
        ///     Amount of time in minutes the device was operating above the warning composite temperature threshold.
        /// </summary>
        private readonly uint _WarningCompositeTemperatureTime;

        /// <summary>
        ///     Amount of time in minutes the device was operating above the critical composite temperature threshold.
        /// </summary>
        private readonly uint _CriticalCompositeTemperatureTime;

        /// <summary>
        /// The eight sensors fill offsets 200 to 215. Like the composite temperature, they hold
        /// Kelvin, so the getters subtract 273.
        /// </summary>
        private readonly ushort _TemperatureSensor1;

        private readonly ushort _TemperatureSensor2;

        private readonly ushort _TemperatureSensor3;

        private readonly ushort _TemperatureSensor4;

        private readonly ushort _TemperatureSensor5;

        private readonly ushort _TemperatureSensor6;

        private readonly ushort _TemperatureSensor7;

        private readonly ushort _TemperatureSensor8;

        /// <summary>
        /// Brings the total to 512 bytes: 32 + 10 × 16 + 2 × 4 + 8 × 2 + 296. The struct describes
        /// exactly that size, so a source buffer must hold at least 512 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 296)]
        private readonly byte[] _Reserved1;

        /// <summary>
        ///     Normalized percentage (0 to 100%) of remaining spare capacity available.
        /// </summary>
        public int AvailableSpare => _AvailableSpare;

        /// <summary>
        ///     Normalized threshold of consumed spare capacity.
        /// </summary>
        public int AvailableSpareThreshold => _AvailableSpareThreshold;

        /// <summary>
        ///     Percentage (0% - 100%, 125% - 255%) of vendor specified estimated lifetime consumed.
        /// </summary>
        public int AvailableSpareUsed => _AvailableSpareUsed;

        /// <summary>
        ///     Amount of time the controller is busy with I/O commands.
        /// </summary>
        public BigInteger ControllerBusyTime => new BigInteger(_ControllerBusyTime);

        /// <summary>
        ///     Amount of time in minutes the device was operating above the critical composite temperature threshold.
        /// </summary>
        public long CriticalCompositeTemperatureTime => _CriticalCompositeTemperatureTime;

        /// <summary>
        ///     Important warnings, such as SSD reliability. See <see cref="NvmeCriticalWarning" />.
        /// </summary>
        public NvmeCriticalWarning CriticalWarning => _CriticalWarning;

        /// <summary>
        ///     <para>Amount of data read from the controller, in units of 512,000 bytes.</para>
        ///     <para>1 means 512,000 bytes of data read, 2 means 1,024,000 bytes of data read, etc.</para>
        /// </summary>
        public BigInteger DataUnitRead => new BigInteger(_DataUnitRead);

        /// <summary>
        ///     <para>Amount of data written to the controller, in units of 512,000 bytes.</para>
        ///     <para>1 means 512,000 bytes of data written, 2 means 1,024,000 bytes of data written, etc.</para>
        /// </summary>
        public BigInteger DataUnitWritten => new BigInteger(_DataUnitWritten);

        /// <summary>
        ///     Number of Error Information log entries over the life of the controller.
        /// </summary>
        public BigInteger ErrorInfoLogEntryCount => new BigInteger(_ErrorInfoLogEntryCount);

        /// <summary>
        ///     Number of read commands completed.
        /// </summary>
        public BigInteger HostReadCommands => new BigInteger(_HostReadCommands);

        /// <summary>
        ///     Number of write commands completed.
        /// </summary>
        public BigInteger HostWrittenCommands => new BigInteger(_HostWrittenCommands);

        /// <summary>
        ///     Number of occurances where the controller detected an unrecovered data integrity error.
        /// </summary>
        public BigInteger MediaErrors => new BigInteger(_MediaErrors);

        /// <summary>
        ///     Number of power cycles.
        /// </summary>
        public BigInteger PowerCycle => new BigInteger(_PowerCycle);

        /// <summary>
        ///     Number of power on hours.
        /// </summary>
        public BigInteger PowerOnHours => new BigInteger(_PowerOnHours);

        /// <summary>
        ///     Composite temperture of the controller. Affected by all temperature sensors.
        ///     See <see cref="TemperatureSensor1" />.
        /// </summary>
        public int Temperature => BitConverter.ToInt16(_Temperature, 0) - 273;

        /// <summary>
        ///     Temperature sensor located on the controller. Zero if unsupported.
        /// </summary>
        public int TemperatureSensor1
        {
            // A raw zero means the sensor is not reported and is returned as 0 rather than -273.
            // Otherwise Kelvin becomes Celsius by subtracting 273, so 318 gives 45. A reading of
            // exactly 273 also returns 0, so 0 alone does not tell the two cases apart.
            get
            {
                if (_TemperatureSensor1 == 0)
                    return 0;
                return _TemperatureSensor1 - 273;
            }
        }

        /// <summary>
        ///     Temperature sensor located on the controller. Zero if unsupported
        /// </summary>
        public int TemperatureSensor2
        {
            // Same rule as TemperatureSensor1: raw zero stays 0, otherwise subtract 273.
            get
            {
                if (_TemperatureSensor2 == 0)
                    return 0;
                return _TemperatureSensor2 - 273;
            }
        }

        /// <summary>
        ///     Temperature sensor located on the controller. Zero if unsupported
        /// </summary>
        public int TemperatureSensor3
        {
            // Same rule as TemperatureSensor1: raw zero stays 0, otherwise subtract 273.
            get
            {
                if (_TemperatureSensor3 == 0)
                    return 0;
                return _TemperatureSensor3 - 273;
            }
        }

        /// <summary>
        ///     Temperature sensor located on the controller. Zero if unsupported
        /// </summary>
        public int TemperatureSensor4
        {
            // Same rule as TemperatureSensor1: raw zero stays 0, otherwise subtract 273.
            get
            {
                if (_TemperatureSensor4 == 0)
                    return 0;
                return _TemperatureSensor4 - 273;
            }
        }

        /// <summary>
        ///     Temperature sensor located on the controller. Zero if unsupported
        /// </summary>
        public int TemperatureSensor5
        {
            // Same rule as TemperatureSensor1: raw zero stays 0, otherwise subtract 273.
            get
            {
                if (_TemperatureSensor5 == 0)
                    return 0;
                return _TemperatureSensor5 - 273;
            }
        }

        /// <summary>
        ///     Temperature sensor located on the controller. Zero if unsupported
        /// </summary>
        public int TemperatureSensor6
        {
            // Same rule as TemperatureSensor1: raw zero stays 0, otherwise subtract 273.
            get
            {
                if (_TemperatureSensor6 == 0)
                    return 0;
                return _TemperatureSensor6 - 273;
            }
        }

        /// <summary>
        ///     Temperature sensor located on the controller. Zero if unsupported
        /// </summary>
        public int TemperatureSensor7
        {
            // Same rule as TemperatureSensor1: raw zero stays 0, otherwise subtract 273.
            get
            {
                if (_TemperatureSensor7 == 0)
                    return 0;
                return _TemperatureSensor7 - 273;
            }
        }

        /// <summary>
        ///     Temperature sensor located on the controller. Zero if unsupported
        /// </summary>
        public int TemperatureSensor8
        {
            // Same rule as TemperatureSensor1: raw zero stays 0, otherwise subtract 273.
            get
            {
                if (_TemperatureSensor8 == 0)
                    return 0;
                return _TemperatureSensor8 - 273;
            }
        }

        /// <summary>
        ///     Amount of times the controller has been shutdown without notification.
        /// </summary>
        public BigInteger UnsafeShutdowns => new BigInteger(_UnsafeShutdowns);

        /// <summary>
        ///     Amount of time in minutes the device was operating above the warning composite temperature threshold.
        /// </summary>
        public long WarningCompositeTemperatureTime => _WarningCompositeTemperatureTime;

        /// <summary>
        /// The byte[] fields are compared by content, so two records read from equal bytes are equal.
        /// </summary>
        public bool Equals(NvmeHealthInfoLog other) => _CriticalWarning.Equals(other._CriticalWarning) && ArrayEquals(_Temperature, other._Temperature) && _AvailableSpare == other._AvailableSpare && _AvailableSpareThreshold == other._AvailableSpareThreshold && _AvailableSpareUsed == other._AvailableSpareUsed && ArrayEquals(_Reserved0, other._Reserved0) && ArrayEquals(_DataUnitRead, other._DataUnitRead) && ArrayEquals(_DataUnitWritten, other._DataUnitWritten) && ArrayEquals(_HostReadCommands, other._HostReadCommands) && ArrayEquals(_HostWrittenCommands, other._HostWrittenCommands) && ArrayEquals(_ControllerBusyTime, other._ControllerBusyTime) && ArrayEquals(_PowerCycle, other._PowerCycle) && ArrayEquals(_PowerOnHours, other._PowerOnHours) && ArrayEquals(_UnsafeShutdowns, other._UnsafeShutdowns) && ArrayEquals(_MediaErrors, other._MediaErrors) && ArrayEquals(_ErrorInfoLogEntryCount, other._ErrorInfoLogEntryCount) && _WarningCompositeTemperatureTime == other._WarningCompositeTemperatureTime && _CriticalCompositeTemperatureTime == other._CriticalCompositeTemperatureTime && _TemperatureSensor1 == other._TemperatureSensor1 && _TemperatureSensor2 == other._TemperatureSensor2 && _TemperatureSensor3 == other._TemperatureSensor3 && _TemperatureSensor4 == other._TemperatureSensor4 && _TemperatureSensor5 == other._TemperatureSensor5 && _TemperatureSensor6 == other._TemperatureSensor6 && _TemperatureSensor7 == other._TemperatureSensor7 && _TemperatureSensor8 == other._TemperatureSensor8 && ArrayEquals(_Reserved1, other._Reserved1);

        private static bool ArrayEquals(byte[] pLeft, byte[] pRight) => StructuralComparisons.StructuralEqualityComparer.Equals(pLeft, pRight);

        private static int ArrayHash(byte[] pArray) => StructuralComparisons.StructuralEqualityComparer.GetHashCode(pArray);

        public override bool Equals(object obj) => obj is NvmeHealthInfoLog nvmeHealthInfoLog && Equals(nvmeHealthInfoLog);

        public override int GetHashCode()
        {
            // Lets the multiply-and-xor chain wrap on overflow instead of throwing when the build
            // turns on overflow checking.
            unchecked
            {
                // Fields are mixed in declaration order, each step multiplying the running value
                // by 397 before the xor. Swapping two lines changes every resulting hash. The byte[]
                // fields are hashed by content, as Equals compares them.
                var hashCode = _CriticalWarning.GetHashCode();
                hashCode = (hashCode * 397) ^ ArrayHash(_Temperature);
                hashCode = (hashCode * 397) ^ _AvailableSpare.GetHashCode();
                hashCode = (hashCode * 397) ^ _AvailableSpareThreshold.GetHashCode();
                hashCode = (hashCode * 397) ^ _AvailableSpareUsed.GetHashCode();
                hashCode = (hashCode * 397) ^ ArrayHash(_Reserved0);
                hashCode = (hashCode * 397) ^ ArrayHash(_DataUnitRead);
                hashCode = (hashCode * 397) ^ ArrayHash(_DataUnitWritten);
                hashCode = (hashCode * 397) ^ ArrayHash(_HostReadCommands);
                hashCode = (hashCode * 397) ^ ArrayHash(_HostWrittenCommands);
                hashCode = (hashCode * 397) ^ ArrayHash(_ControllerBusyTime);
                hashCode = (hashCode * 397) ^ ArrayHash(_PowerCycle);
                hashCode = (hashCode * 397) ^ ArrayHash(_PowerOnHours);
                hashCode = (hashCode * 397) ^ ArrayHash(_UnsafeShutdowns);
                hashCode = (hashCode * 397) ^ ArrayHash(_MediaErrors);
                hashCode = (hashCode * 397) ^ ArrayHash(_ErrorInfoLogEntryCount);
                // The uint is cast to int. Values above int.MaxValue wrap to negative, which only
                // alters the hash bits, not the stored value.
                hashCode = (hashCode * 397) ^ (int)_WarningCompositeTemperatureTime;
                hashCode = (hashCode * 397) ^ (int)_CriticalCompositeTemperatureTime;
                hashCode = (hashCode * 397) ^ _TemperatureSensor1.GetHashCode();
                hashCode = (hashCode * 397) ^ _TemperatureSensor2.GetHashCode();
                hashCode = (hashCode * 397) ^ _TemperatureSensor3.GetHashCode();
                hashCode = (hashCode * 397) ^ _TemperatureSensor4.GetHashCode();
                hashCode = (hashCode * 397) ^ _TemperatureSensor5.GetHashCode();
                hashCode = (hashCode * 397) ^ _TemperatureSensor6.GetHashCode();
                hashCode = (hashCode * 397) ^ _TemperatureSensor7.GetHashCode();
                hashCode = (hashCode * 397) ^ _TemperatureSensor8.GetHashCode();
                hashCode = (hashCode * 397) ^ ArrayHash(_Reserved1);
                return hashCode;
            }
        }

        /// <summary>
        /// Both operators route through Equals, so == and != never disagree with it.
        /// </summary>
        public static bool operator ==(NvmeHealthInfoLog left, NvmeHealthInfoLog right) => left.Equals(right);

        public static bool operator !=(NvmeHealthInfoLog left, NvmeHealthInfoLog right) => !left.Equals(right);

    }

}
