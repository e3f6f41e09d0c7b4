/*
 * Reads a file as comma-separated rows by fixing the delimiter of DelimiterSeparatedFile to a
 * comma.
 */
namespace Microsoft.Speech.Tools
{
    //<summary>
    //CSV (Comma-Separated Values) is a common data format in the industry.
    //</summary>
    //<remarks><para>Microsoft.Speech.Tools.CsvFile class derives from the generic 
    //Microsoft.Speech.Tools.DelimiterSeparatedFile and is a special-cased version 
    //where the delimiter character is a comma.
    //</para><para>See <see cref="Microsoft.Speech.Tools.DelimiterSeparatedFile"/></para></remarks>
    public class CsvFile : DelimiterSeparatedFile
    {
        /// <summary>
        /// Escaping is off here, so backslashes and double quotes are kept as ordinary characters
        /// and every comma splits cells.
        /// </summary>
        public CsvFile(string fileName)
            : base(',', fileName)
        {
        }

        /// <summary>
        /// Optionally supports escaping commas within each cell
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="escapeCommas">True to allow escaping of commas; false to disallow escaping of commas</param>
        public CsvFile(string fileName, bool escapeCommas)
            : base(',', fileName, escapeCommas)
        {
        }
    }
}
