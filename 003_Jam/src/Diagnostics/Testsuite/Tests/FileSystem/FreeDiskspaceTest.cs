using System;
using System.Globalization;
using System.IO;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Results;
using Jam.Diagnostics.Testsuite.Utils;
using Jam.ExtensionMethods;
using Jam.Properties;

namespace Jam.Diagnostics.Testsuite.Tests.FileSystem {
    /// <summary>
    ///     Test whether there is a minimum of free space on the given drive.
    /// </summary>
    public class FreeDiskspaceTest : DiagnosticTestBase {
        /// <summary>
        /// The suffixes for byte size
        /// </summary>
        private readonly string[] byteSuffix = {"B", "kB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB"};

        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="pDriveName">Name of the drive.</param>
        /// <param name="pMinFreeBytes">The minimum of free space in bytes.</param>
        public FreeDiskspaceTest(string pDriveName, long pMinFreeBytes) {
            // Empty names are rejected with ArgumentNullException too, keeping a single error type
            // for both cases.
            if (string.IsNullOrEmpty(pDriveName)) {
                throw new ArgumentNullException(nameof(pDriveName));
            }

            // DriveInfo.Name ends in the directory separator, e.g. "C:\" on Windows, so "C:" is
            // normalised to "C:\" to let the exact comparison in Execute match.
            if (!pDriveName.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)) {
                pDriveName += Path.DirectorySeparatorChar;
            }

            this.DriveName = pDriveName;
            this.MinimalFreeBytes = pMinFreeBytes;
        }

        /// <summary>
        ///     Number of minimal free bytes needed.
        /// </summary>
        public long MinimalFreeBytes { get; set; }

        /// <summary>
        ///     Name of the drive, which should be checked.
        /// </summary>
        public string DriveName { get; set; }

        /// <summary>
        /// Formats the size in bytes to a human readable format.
        /// </summary>
        /// <param name="pBytes">The number of bytes.</param>
        /// <returns></returns>
        private string FormatBytes(long pBytes) {
            // Negative values are formatted by magnitude with a leading minus; long.MinValue
            // cannot be negated and would overflow.
            if (pBytes < 0) {
                return "-" + this.FormatBytes(-pBytes);
            }

            // Log of zero is negative infinity, so zero is handled before taking the logarithm.
            if (pBytes == 0) {
                return "0" + this.byteSuffix[0];
            }

            // Floor of log base 1024 picks the unit, e.g. 1536 gives index 1 (kB) and 1536 / 1024
            // = 1.50 kB. Floating rounding near exact powers can pick the lower unit.
            int index = (int) Math.Log(pBytes, 1024);
            // The shift computes 1024^index; the largest long stays below the EB index 6, so the
            // shift never exceeds 60 bits.
            decimal mantis = (decimal) pBytes / (1L << (index * 10));
            return string.Format(CultureInfo.InvariantCulture,
                "{0:n} {1}", mantis, this.byteSuffix[index]);
        }

        /// <summary>
        ///     Executes the diagnostic test which should be carried out.
        /// </summary>
        public override IDiagnosticTestResult Execute() {
            // Starts as Failure with "not available" so a drive that is absent or never ready
            // keeps that result.
            DiagnosticDefaultTestResult toReturn = new DiagnosticDefaultTestResult();
            toReturn.State = DiagnosticTestState.Failure;
            toReturn.Message = Resources.Drive0NotAvailable.FormatString(this.DriveName);
            try {
                DriveInfo[] driveInformations = DriveInfo.GetDrives();

                for (int i = 0; i < driveInformations.Length; i++) {
                    DriveInfo driveInformation = driveInformations[i];
                    // Drives that are not ready throw when queried for space, so they are skipped
                    // and count as unavailable.
                    if (!driveInformation.IsReady) {
                        continue;
                    }

                    // Ordinal case-sensitive comparison: "c:\" does not match "C:\".
                    if (driveInformation.Name != this.DriveName) {
                        continue;
                    }

                    long length = driveInformation.AvailableFreeSpace;
                    // Free space equal to the minimum still gives Warning; it must be strictly
                    // greater for Success.
                    toReturn.State = length > this.MinimalFreeBytes
                        ? DiagnosticTestState.Success
                        : DiagnosticTestState.Warning;
                    toReturn.Message = Resources.FreeSpace0Of_1_OnDrive2Needed3.FormatString(
                        this.FormatBytes(length),
                        this.FormatBytes(driveInformation.TotalSize),
                        driveInformation.Name,
                        this.FormatBytes(this.MinimalFreeBytes));
                }
            } catch (IOException e) {
                // I/O and access errors, such as a drive becoming unready mid-loop, replace the
                // result with the exception message.
                toReturn.State = DiagnosticTestState.Failure;
                toReturn.Message = e.Message;
            } catch (UnauthorizedAccessException e) {
                toReturn.State = DiagnosticTestState.Failure;
                toReturn.Message = e.Message;
            }

            return toReturn;
        }
    }
}
