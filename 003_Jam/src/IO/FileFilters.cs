using System;

namespace Jam.IO
{
    // ********* The available flags can depend on the given system (e.g. external applications might need to be installed to use them))
    [Flags]
    public enum FileFilters : long
    {
        /// <summary>
        /// Backed by long because values exceed the int range: Wav is 2^40. Each member is a single
        /// bit, so a new member must take the next power of two, 2^41 = 2199023255552. Otherwise it
        /// would overlap an existing filter.
        /// </summary>
        None = 0,
        Supported = 1,
     
        AllFiles = 2,
        Text = 4,
        Html = 8,
        SQL = 16,
        CSS = 32,
        Eml = 64,
        Msg = 128,
        Csv = 256,
        Xml = 512,
        Bmp = 1024,
        Jpeg = 2048,
        Gif = 4096,
        Png = 8192,
        Zip = 16384,
        Pdf = 32768,
        Exec = 65536,
        Excel = 131072, // Special flag, works with all Excel types
        Word = 262144,
        PowerPoint = 524288,
        Publisher = 1048576,
        Access = 2097152,  // Special flag, works with all Access types
        Mdb = 4194304,
        Pfx = 8388608,
        Exe = 16777216,
        Com = 33554432,
        Bat = 67108864,
        Vbs = 134217728,
        Ps = 268435456,
        Ps1 = 536870912,
        Ps2 = 1073741824,
        Xps = 2147483648,
        Rtf = 4294967296,
        Mht = 8589934592,
        Xls = 17179869184,
        Xlsx = 34359738368,
        Ico = 68719476736,
        Emf = 137438953472,
        Tiff = 274877906944,
        Wmf = 549755813888,
        Wav = 1099511627776,

        // Other names of the members above, as FileFilter uses them.
        All = AllFiles,
        All1 = Supported,
        Email = Msg,
        Bitmap = Bmp,
        Sql = SQL,
        Css = CSS,
        Executable = Exe,
        Doc = Word,
        Ppt = PowerPoint,
        Pub = Publisher

   
    }
}
