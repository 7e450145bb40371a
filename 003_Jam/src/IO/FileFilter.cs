/*
 * Builds file-dialog filter strings of the form caption|pattern from a FileFilters flag value,
 * using fixed wildcard patterns and localized captions from Resources. GetFilterString walks the
 * flags in a fixed order, and _AddFilter appends one caption|pattern pair while also collecting
 * every added pattern into a combined list. That list then becomes a leading "supported files"
 * entry, unless an "all files" entry is added instead. GetDefaultFilter maps a single flag to one
 * default pattern.
 */
using System;

using Jam.ExtensionMethods;

using Jam.Properties;

namespace Jam.IO {
	public static class FileFilter {
		const string ACCESS_FILE_FILTER = "*.mdb;*.accdb";
		const string ALL_FILE_FILTERS = "*.*";
		const string BITMAP_FILE_FILTER = "*.bmp";
		const string CSS_FILE_FILTER = "*.css";
		const string CSV_FILE_FILTER = "*.csv";
		const string DOC_FILE_FILTER = "*.doc;*.docx;*.dot;*.dotx";
		const string EMF_FILE_FILTER = "*.emf";
		const string EML_FILE_FILTER = "*.eml";
		const string EML_FILE_FILTERS = EML_FILE_FILTER;
		const string EXECUTABLE_FILE_FILTER = "*.exe";
		const string EXEC_FILE_FILTERS = "*.exe;*.bat;*.cmd;*.ps;*.ps1;*.ps2;*.vbs";
		const string EXE_FILE_FILTER = "*.exe";
		/// <summary>
		/// Joins the patterns collected for the combined entry; each pattern gets a trailing
		/// divider, so the combined list ends with ";".
		/// </summary>
		const string FILTER_DIVIDER = ";";
		/// <summary>
		/// One dialog entry: caption, a pipe, then one or more semicolon-separated patterns.
		/// </summary>
		const string FILTER_STRING_FORMAT = "{0}|{1}";
		const string GIF_FILE_FILTER = "*.gif";
		const string HTML_FILE_FILTERS = "*.html;*.htm";
		const string HTML_FILE_FILTER = "*.html";
		const string ICO_FILE_FILTER = "*.ico";
		const string JPEG_FILE_FILTER = "*.jpg;*.jpeg";
		const string MDB_FILE_FILTER = "*.mdb";
		const string MHT_FILE_FILTER = "*.mht";
		const string MSG_FILE_FILTERS = "*.msg;*.tnef;*.eml";
		const string MSG_FILE_FILTER = "*.msg";
		const string PDF_FILE_FILTER = "*.pdf";
		const string PFX_FILE_FILTER = "*.pfx";
		const string PNG_FILE_FILTER = "*.png";
		const string PPT_FILE_FILTER = "*.ppt;*.pptx;*.pot;*.potx";
		const string PUB_FILE_FILTER = "*.pub;*.pubx";
		const string RTF_FILE_FILTER = "*.rtf";
		const string SQL_FILE_FILTER = "*.sql";
		const string TIFF_FILE_FILTER = "*.tiff";
		const string TEXT_FILE_FILTER = "*.txt";
		const string TXT_FILE_FILTER = "*.txt";
		const string WMF_FILE_FILTER = "*.wmf";
		const string XLS_FILE_FILTER = "*.xls";
		const string XLS_FILE_FILTERS = "*.xls;*.xlsx";
		const string XLSX_FILE_FILTER = "*.xlsx";
		const string XML_FILE_FILTER = "*.xml";
		const string XML_FILE_FILTERS = "*.xml";
		const string XPS_FILE_FILTER = "*.xps";
		const string ZIP_FILE_FILTER = "*.zip";
		const string ZIP_FILE_FILTER1 = "*.zip";
		const string WAV_FILE_FILTER = "*.wav";



		#region staticmethods


		/// <summary>
		/// Narrows by numeric range first and then switches only on the members expected in that
		/// range. A value that is not one of the listed members of its range, or that combines
		/// several flags, returns string.Empty.
		/// </summary>
		public static string GetDefaultFilter(FileFilters pFileFilters) {
			if ((long)pFileFilters > 64) {
				if ((long)pFileFilters <= 512) {
					switch (pFileFilters) {
						case FileFilters.Msg:
							return MSG_FILE_FILTER;
						case FileFilters.Xml:
							return XML_FILE_FILTER;
					}
				}
				else {
					switch (pFileFilters) {
						case FileFilters.Zip:
							return ZIP_FILE_FILTER;
						case FileFilters.Exec:
							return EXE_FILE_FILTER;
					}
				}
			}
			else if ((long)pFileFilters > 4) {
				switch (pFileFilters) {
					case FileFilters.Html:
						return HTML_FILE_FILTER;
					case FileFilters.Eml:
						return EML_FILE_FILTER;
				}
			}
			else {
				switch (pFileFilters) {
					case FileFilters.All:
					case FileFilters.All1:
						return ALL_FILE_FILTERS;
					case FileFilters.Text:
						return TXT_FILE_FILTER;
				}
			}
			return string.Empty;
		}
		/// <summary>
		/// Each flag test requires every bit of that member to be present, so a multi-bit member
		/// only matches when all of its bits are set. The order of the tests is the order of the
		/// entries in the result. Overlapping members such as Eml and Email each add their own
		/// entry when both are set, and their patterns are then repeated in the combined list.
		/// </summary>
		public static string GetFilterString(FileFilters pFilters) {
			// Accumulates each added pattern plus ";" for the leading combined entry.
			string vAllFilters = string.Empty;
			string vRetval = string.Empty;

			if ((pFilters & FileFilters.Text) == FileFilters.Text) {
				vRetval += _AddFilter(Resources.STextFilesCaption, TXT_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Html) == FileFilters.Html) {
				vRetval += _AddFilter(Resources.SHtmlFilesCaption, HTML_FILE_FILTERS, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Excel) == FileFilters.Excel) {
				vRetval += _AddFilter(Resources.SExcelFilesCaption, XLS_FILE_FILTERS, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Csv) == FileFilters.Csv) {
				vRetval += _AddFilter(Resources.SCsvFilesCaption, CSV_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Xml) == FileFilters.Xml) {
				vRetval += _AddFilter(Resources.SXmlFilesCaption, XML_FILE_FILTERS, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Eml) == FileFilters.Eml) {
				vRetval += _AddFilter(Resources.SEmlFilesCaption, EML_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Email) == FileFilters.Email) {
				vRetval += _AddFilter(Resources.SEmlFilesCaption, EML_FILE_FILTERS, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Zip) == FileFilters.Zip) {
				vRetval += _AddFilter(Resources.SZipFileCaption, ZIP_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Bitmap) == FileFilters.Bitmap) {
				vRetval += _AddFilter(Resources.SBitmapFileCaption, BITMAP_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Jpeg) == FileFilters.Jpeg) {
				vRetval += _AddFilter(Resources.SJpegFileCaption, JPEG_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Gif) == FileFilters.Gif) {
				vRetval += _AddFilter(Resources.SGifFileCaption, GIF_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Png) == FileFilters.Png) {
				vRetval += _AddFilter(Resources.SPngFileCaption, PNG_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Mdb) == FileFilters.Mdb) {
				vRetval += _AddFilter(Resources.SMdbFileCaption, MDB_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Pdf) == FileFilters.Pdf) {
				vRetval += _AddFilter(Resources.SPdfFileCaption, PDF_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Sql) == FileFilters.Sql) {
				vRetval += _AddFilter(Resources.SSQLFilesCaption, SQL_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Css) == FileFilters.Css) {
				vRetval += _AddFilter(Resources.SCSSFilesCaption, CSS_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Exec) == FileFilters.Exec) {
				vRetval += _AddFilter(Resources.SExecFilesCaption, EXEC_FILE_FILTERS, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Executable) == FileFilters.Executable) {
				vRetval += _AddFilter(Resources.SExecFilesCaption, EXE_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Doc) == FileFilters.Doc) {
				vRetval += _AddFilter(Resources.SDocFilesCaption, DOC_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Ppt) == FileFilters.Ppt) {
				vRetval += _AddFilter(Resources.SPptFilesCaption, PPT_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Pub) == FileFilters.Pub) {
				vRetval += _AddFilter(Resources.SPubFilesCaption, PUB_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Access) == FileFilters.Access) {
				vRetval += _AddFilter(Resources.SMdbFileCaption, MDB_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Pfx) == FileFilters.Pfx) {
				vRetval += _AddFilter(Resources.PfxFilesCaption, PFX_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Xps) == FileFilters.Xps) {
				vRetval += _AddFilter(Resources.XpsFilesCaption, XPS_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Rtf) == FileFilters.Rtf) {
				vRetval += _AddFilter(Resources.RtfFilesCaption, RTF_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Mht) == FileFilters.Mht) {
				vRetval += _AddFilter(Resources.MhtFilesCaption, MHT_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Xls) == FileFilters.Xls) {
				vRetval += _AddFilter(Resources.XlsFilesCaption, XLS_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Xlsx) == FileFilters.Xlsx) {
				vRetval += _AddFilter(Resources.XlsxFilesCaption, XLSX_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Ico) == FileFilters.Ico) {
				vRetval += _AddFilter(Resources.IcoFilesCaption, ICO_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Emf) == FileFilters.Emf) {
				vRetval += _AddFilter(Resources.EmfFilesCaption, EMF_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Tiff) == FileFilters.Tiff) {
				vRetval += _AddFilter(Resources.TiffFilesCaption, TIFF_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Wmf) == FileFilters.Wmf) {
				vRetval += _AddFilter(Resources.WmfFilesCaption, WMF_FILE_FILTER, ref vAllFilters);
			}
			if ((pFilters & FileFilters.Wav) == FileFilters.Wav) {
				vRetval += _AddFilter(Resources.WavFilesCaption, WAV_FILE_FILTER, ref vAllFilters);
			}
			// Adds the "all files" entry when All is set, or when All1 is set and no specific type
			// was matched. The empty check keeps All1 from adding a catch-all when real types are
			// already listed.
			if ((pFilters & FileFilters.All) == FileFilters.All
				|| (string.IsNullOrEmpty(vAllFilters) && (pFilters & FileFilters.All1) == FileFilters.All1)) {
				vRetval += _AddFilter(Resources.SAllFilesCaption, ALL_FILE_FILTERS, ref vAllFilters);
			}
			else if ((pFilters & FileFilters.All1) != FileFilters.All1) {
				vRetval = FILTER_STRING_FORMAT.FormatString(Resources.SSupportedFilesCaption, vAllFilters) + "|" + vRetval;
			}

			// Every entry ends with "|", so trimming removes the trailing separator. If nothing
			// matched, the result is empty.
			return vRetval.Trim('|');
		}
		/// <summary>
		/// Returns one "caption|pattern|" entry and, as a side effect, appends the pattern to the
		/// caller's running combined list through the ref parameter.
		/// </summary>
		static string _AddFilter(string pCaption, string pFilter, ref string pAllFilters) {
			pAllFilters = pAllFilters + pFilter + FILTER_DIVIDER;
			return FILTER_STRING_FORMAT.FormatString(pCaption, pFilter) + "|";
		}

		#endregion
	}
}
