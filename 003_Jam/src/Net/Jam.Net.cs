/*
 * Builds and sends a multipart/form-data request from text fields and local files collected by
 * chained setter calls, each keyed by form field name, so a repeated name replaces the earlier
 * value. Submit turns every field and file into one part and asks each part for its exact size,
 * which also renders its header bytes. It sets Content-Length from the total, then streams each
 * part's headers, body and a trailing CRLF, followed by the closing delimiter. Fields go before
 * files. If anything throws, the part streams already opened are disposed and the exception is
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Jam.ExtensionMethods;

namespace Jam.Net
{
    public class HttpForm
    {
        /// <summary>
        /// Maps a field name to a local file path. The path is also sent as the part's filename.
        /// </summary>
        private readonly Dictionary<string, string> _files = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _fields = new Dictionary<string, string>();

        public HttpForm( Uri url )
        {
            Url = url;
            Method = "POST";
        }

        #region Properties

        public string Method { get; set; }

        public string UserAgent { get; set; }

        public Uri Url { get; set; }

        #endregion Properties

        #region Public Methods

        public HttpForm AttachFile( string field, string fileName )
        {
            _files[ field ] = fileName;
            return this;
        }

        public HttpForm ResetForm()
        {
            _files.Clear();
            _fields.Clear();
            return this;
        }

        public HttpForm SetValue( string field, string value )
        {
            _fields[ field ] = value;
            return this;
        }

        public HttpWebResponse Submit()
        {
            return Submit( _files, _fields );
        }

        private HttpWebResponse Submit( Dictionary<string, string> files, Dictionary<string, string> fields )
        {
            var request = ( HttpWebRequest ) WebRequest.Create( Url );
            // Timeout is in milliseconds, so 10000000 is roughly 2.8 hours.
            request.Timeout = 10000000;
            request.Accept = "*/*";
            // Redirect responses are returned to the caller rather than followed.
            request.AllowAutoRedirect = false;
            request.UserAgent = UserAgent;

            var uploadDetailsList = new List<UploadDetails>();

            try
            {
                if( fields != null )
                {
                    foreach( var key in fields.Keys )
                    {
                        var uploadDetails = new UploadDetails();
                        uploadDetails.Headers.Set( "Content-Disposition", "form-data; name=\"" + key + "\"" );
                        // Field values are sent as UTF-8. A memory stream gives the Length that
                        // CalculateLength reads.
                        uploadDetails.SetContent( new MemoryStream( Encoding.UTF8.GetBytes( fields[ key ] ) ) );
                        uploadDetailsList.Add( uploadDetails );
                    }
                }

                if( files != null )
                {
                    foreach( var fileName in files.Keys )
                    {
                        var uploadDetails = new UploadDetails();
                        uploadDetails.Headers.Set( "Content-Disposition", "form-data; name=\"" + fileName + "\"; filename=\"" + files[ fileName ] + "\"" );
                        uploadDetails.Headers.Set( "Content-Type", "application/octet-stream" );
                        // Each file is opened here and stays open until its bytes are written or
                        // the catch block disposes it.
                        uploadDetails.SetContent( File.OpenRead( files[ fileName ] ) );
                        uploadDetailsList.Add( uploadDetails );
                    }
                }

                var boundary = "----------------------------" + DateTime.Now.Ticks.ToString( "x", System.Globalization.CultureInfo.InvariantCulture );

                // Every part already ends in CRLF, so the closing delimiter follows it directly.
                var boundaryBytes = Encoding.UTF8.GetBytes( "--" + boundary + "--\r\n" );

                long contentLength = 0;
                foreach( var d in uploadDetailsList )
                {
                    // This has to run before the write loop, because this call is what fills each
                    // part's HeaderBytes.
                    contentLength += d.CalculateLength( boundary );
                }

                request.Method = Method;
                request.ContentType = @"multipart/form-data; boundary=" + boundary;
                // HttpWebRequest expects exactly this many bytes. The sum must match what the loop
                // below writes: headers, content and CRLF for each part, then the closing
                // delimiter.
                request.ContentLength = contentLength + boundaryBytes.Length;

                int read;
                var buffer = new byte[ 8192 ];
                var crLfBytes = Encoding.UTF8.GetBytes( "\r\n" );

                using( var stream = request.GetRequestStream() )
                {
                    foreach( var d in uploadDetailsList )
                    {
                        stream.Write( d.HeaderBytes, 0, d.HeaderBytes.Length );
                        while( ( read = d.Content.Read( buffer, 0, buffer.Length ) ) > 0 )
                        {
                            stream.Write( buffer, 0, read );
                        }
                        // Each content stream is released as soon as it has been copied, rather
                        // than at the end of the request.
                        d.Content.Dispose();
                        stream.Write( crLfBytes, 0, crLfBytes.Length );
                    }

                    stream.Write( boundaryBytes, 0, boundaryBytes.Length );
                }

                return ( HttpWebResponse ) request.GetResponse();
            }
            catch( Exception ex )
            {
                Console.WriteLine( ex.Message );

                foreach( var uploadDetailse in uploadDetailsList )
                {
                    if( uploadDetailse.Content != null )
                    {
                        uploadDetailse.Content.Dispose();
                    }
                }

                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        #endregion Public Methods

        #region Other

        /// <summary>
        /// One body part: its headers, its content stream, and the header text rendered for the
        /// last boundary passed to CalculateLength.
        /// </summary>
        private class UploadDetails
        {
            private readonly System.Collections.Specialized.NameValueCollection _headers = new System.Collections.Specialized.NameValueCollection();

            public Stream Content { get; private set; }

            public byte[] HeaderBytes { get; private set; }

            public System.Collections.Specialized.NameValueCollection Headers
            {
                get { return _headers; }
            }

            /// <summary>
            /// Content must be set first, and its stream must report Length. Header lines end in
            /// CRLF, as multipart requires, whatever Environment.NewLine is.
            /// </summary>
            public long CalculateLength( string boundary )
            {
                var psb = new StringBuilder();

                psb.Append( "--" );
                psb.Append( boundary ).Append( "\r\n" );

                // Keys come out in the order they were first set, so a file part lists
                // Content-Disposition before Content-Type.
                for( var i = 0; i < Headers.AllKeys.Length; i++ )
                {
                    var key = Headers.AllKeys[ i ];
                    psb.Append( key );
                    psb.Append( ": " );
                    psb.Append( Headers[ key ] ).Append( "\r\n" );
                }

                psb.Append( "\r\n" );

                HeaderBytes = Encoding.UTF8.GetBytes( psb.ToString() );

                // The 2 counts the CRLF written after the content. For field a="xy" and boundary
                // B, the header is "--B\r\n" (5) plus the disposition line (42) plus the blank
                // line (2), giving 49. Adding 2 content bytes and 2 for the CRLF gives 53.
                return HeaderBytes.Length + Content.Length + 2;
            }

            public void SetContent( Stream content )
            {
                Content = content;
            }
        }

        #endregion Other
    }
}
