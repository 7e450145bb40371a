/*
 * Models an inclusive range of IPv4 addresses and builds it from text in CIDR, address/mask,
 * begin-end or single-address form. Parse picks the form, the From helpers turn the text into
 * 32-bit numbers through ParseIPAddress, and CreateRange turns the two numbers back into IPAddress
 * ends for the constructor. The fields are readonly, and Contains, Overlaps and enumeration all
 * compare or walk the ends as unsigned 32-bit values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Jam.ExtensionMethods;

namespace Jam.Net
{
    public class IPAddressRange : IEnumerable<IPAddress>
    {
        private static readonly Regex sIPAddressRegex =
            new Regex(@"^(?:25[0-5]|2[0-4]\d|1?\d?\d)(?:\.(?:25[0-5]|2[0-4]\d|1?\d?\d)){3}$", RegexOptions.Compiled);

        [Obsolete( "Use PrivateClassA instead. (16.07.2020)" )]
        public const string cPrivateClassA = "10.0.0.0/8";

        [Obsolete( "Use PrivateClassB instead. (16.07.2020)" )]
        public const string cPrivateClassB = "172.16.0.0/12";

        [Obsolete( "Use PrivateClassC instead. (16.07.2020)" )]
        public const string cPrivateClassC = "192.168.0.0/16";

        /// <summary>
        /// The standard private IPv4 blocks in CIDR notation, in the form Parse accepts.
        /// </summary>
        private static readonly string sPrivateClassA = "10.0.0.0/8";
        private static readonly string sPrivateClassB = "172.16.0.0/12";
        private static readonly string sPrivateClassC = "192.168.0.0/16";

        public static string PrivateClassA
        {
            get { return sPrivateClassA; }
        }

        public static string PrivateClassB
        {
            get { return sPrivateClassB; }
        }

        public static string PrivateClassC
        {
            get { return sPrivateClassC; }
        }

        private readonly IPAddress mBegin;
        public IPAddress Begin
        {
            get { return mBegin; }
        }

        private readonly IPAddress mEnd;
        public IPAddress End
        {
            get { return mEnd; }
        }

        private readonly long mCount;
        public long Count
        {
            get { return mCount; }
        }

        /// <summary>
        /// Takes the ends as given and does not check their order; only FromRange rejects a begin
        /// above the end.
        /// </summary>
        public IPAddressRange( IPAddress pBegin, IPAddress pEnd )
        {
            if ( pBegin == null ) throw new ArgumentNullException( "pBegin" );

            mBegin = pBegin;

            if ( pEnd == null ) throw new ArgumentNullException( "pEnd" );

            mEnd = pEnd;
            mCount = Math.Abs( (long) pEnd.ToUint32() - pBegin.ToUint32() ) + 1;
        }

        public bool Overlaps( IPAddressRange pOtherIPAddressRange )
        {
            return ( Begin.ToUint32() <= pOtherIPAddressRange.End.ToUint32() && End.ToUint32() >= pOtherIPAddressRange.Begin.ToUint32() );
        }

        public static IPAddressRange Parse( string pSubnetString )
        {
            if ( pSubnetString == null ) { throw new ArgumentNullException( "pSubnetString" ); }

            // The ordinal replace is case-sensitive and removes every occurrence of the prefix.
            pSubnetString = pSubnetString.Replace( "http://", string.Empty, StringComparison.Ordinal );

            string[] lParts = pSubnetString.Split( '/' );

            if ( lParts.Length == 2 && sIPAddressRegex.IsMatch( lParts[ 0 ] ) )
            {
                if ( sIPAddressRegex.IsMatch( lParts[ 1 ] ) ) { return FromSubnetMask( lParts[ 0 ], lParts[ 1 ] ); }

                int lPrefixLength;
                // A prefix outside 0..32 does not throw here; it falls through and ends in the
                // ArgumentException below.
                if ( int.TryParse( lParts[ 1 ], out lPrefixLength ) && lPrefixLength >= 0 && lPrefixLength <= 32 ) { return FromCidr( lParts[ 0 ], lPrefixLength ); }
            }

            lParts = pSubnetString.Split( '-' );

            if ( lParts.Length == 2 && sIPAddressRegex.IsMatch( lParts[ 0 ] ) && sIPAddressRegex.IsMatch( lParts[ 1 ] ) ) { return FromRange( lParts[ 0 ], lParts[ 1 ] ); }

            // A bare address becomes a range with Begin equal to End and Count 1.
            if ( sIPAddressRegex.IsMatch( pSubnetString ) )
            {
                uint lIPAddressAsUint = ParseIPAddress( pSubnetString );
                return CreateRange( lIPAddressAsUint, lIPAddressAsUint );
            }

            throw new ArgumentException( "Argument invalid: {0}".FormatString( pSubnetString ), "pSubnetString" );
        }

        private static IPAddressRange FromCidr( string pIPAddress, int pPrefixLength )
        {
            // Handled apart because C# masks a uint shift count to five bits, so shifting by 32
            // would leave the mask all ones instead of zero.
            if ( pPrefixLength == 0 ) { return CreateRange( 0u, uint.MaxValue ); }

            uint lIPAddressAsUint = ParseIPAddress( pIPAddress );
            uint lMask = uint.MaxValue;
            lMask <<= 32 - pPrefixLength;
            uint lLowerAsUint = lIPAddressAsUint & lMask;
            uint lUpperAsUint = lIPAddressAsUint | ~lMask;
            return CreateRange( lLowerAsUint, lUpperAsUint );
        }

        private static IPAddressRange FromRange( string pBegin, string pEnd )
        {
            uint lBeginAsUint = ParseIPAddress( pBegin );
            uint lEndAsUint = ParseIPAddress( pEnd );

            if ( lBeginAsUint > lEndAsUint ) { throw new ArgumentException( "Begin {0} is greater than end {1}".FormatString( pBegin, pEnd ) ); }

            return CreateRange( lBeginAsUint, lEndAsUint );
        }

        private static IPAddressRange FromSubnetMask( string pIPAddress, string pSubnetMask )
        {
            uint lIPAddressAsUint = ParseIPAddress( pIPAddress );
            uint lMaskAsUint = ParseIPAddress( pSubnetMask );
            uint lLowerAsUint = lIPAddressAsUint & lMaskAsUint;
            uint lUpperAsUint = lIPAddressAsUint | ~lMaskAsUint;
            return CreateRange( lLowerAsUint, lUpperAsUint );
        }

        private static IPAddressRange CreateRange( uint pCurrentValAsUint, uint pUpperValAsUint )
        {
            // BitConverter emits the least significant byte first on little-endian machines, so
            // the bytes are reversed into the network order that IPAddress(byte[]) expects.
            if ( BitConverter.IsLittleEndian )
            {
                byte[] lIPAddressBytes = BitConverter.GetBytes( pCurrentValAsUint ).Reverse().ToArray();
                byte[] lMaskBytes = BitConverter.GetBytes( pUpperValAsUint ).Reverse().ToArray();
                return new IPAddressRange( new IPAddress( lIPAddressBytes ), new IPAddress( lMaskBytes ) );
            }

            return new IPAddressRange( new IPAddress( pCurrentValAsUint ), new IPAddress( pUpperValAsUint ) );
        }

        private static uint ParseIPAddress( string pIPAddress )
        {
            string[] lIPAddressNodes = pIPAddress.Split( '.' );
            return Convert.ToUInt32( lIPAddressNodes[ 0 ], CultureInfo.InvariantCulture ) << 24 | Convert.ToUInt32( lIPAddressNodes[ 1 ], CultureInfo.InvariantCulture ) << 16 | Convert.ToUInt32( lIPAddressNodes[ 2 ], CultureInfo.InvariantCulture ) << 8 | Convert.ToUInt32( lIPAddressNodes[ 3 ], CultureInfo.InvariantCulture );
        }

        public bool Contains( IPAddress pIPAddress )
        {
            if ( pIPAddress == null ) { throw new ArgumentNullException( "pIPAddress" ); }

            uint lIPAddressAsUint = pIPAddress.ToUint32();

            // Both ends are inclusive.
            if ( Begin.ToUint32() <= lIPAddressAsUint && End.ToUint32() >= lIPAddressAsUint ) { return true; }

            return false;
        }

        // implements the IEnumerable interface. So you can foreach over the instance of this class
        public IEnumerator<IPAddress> GetEnumerator()
        {
            // The address bytes are in network order; converting to host order yields the numeric
            // value so that incrementing steps to the next address.
            int lBeginAsInt = BitConverter.ToInt32( Begin.GetAddressBytes(), 0 );
            int lEndAsInt = BitConverter.ToInt32( End.GetAddressBytes(), 0 );

            uint lBeginAsUint = (uint) IPAddress.NetworkToHostOrder( lBeginAsInt );
            uint lEndAsUint = (uint) IPAddress.NetworkToHostOrder( lEndAsInt );

            // If Begin is above End the loop yields nothing; items are produced lazily as the
            // caller iterates.
            for ( uint lCurrent = lBeginAsUint; lCurrent <= lEndAsUint; lCurrent++ )
            {
                yield return
                    new IPAddress( (long) (uint) IPAddress.HostToNetworkOrder( (int) lCurrent ) );

                // Stops after End itself, since for End 255.255.255.255 the counter would wrap to 0.
                if ( lCurrent == lEndAsUint ) { yield break; }
            }
        }

        #region IEnumerable Members

        /// <summary>
        /// The non-generic enumerator forwards to the typed one so both yield the same sequence.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
