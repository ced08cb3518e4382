using System;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace Resources.IO
{
    /// <summary>
    /// خواندن فایل های CSV
    /// </summary>
    public class CSVReader
    {
        /// <summary>
        /// CSV types انواع
        /// </summary>
        public enum DelimitedTypes
        {
            /// <summary>
            /// Double Quotation
            /// </summary>
            DoubleQuotation,
            /// <summary>
            /// Comma
            /// </summary>
            Comma,
            /// <summary>
            /// Tab Delimited
            /// </summary>
            TabDelimited
        }

        /// <summary>
        /// Every value of this enum currently maps to the same FMT=Delimited setting, so the chosen
        /// type does not change how the file is parsed.
        /// </summary>
        private DelimitedTypes DelimitedType;

        /// <summary>
        /// سازنده کلاس جدید CSV برای بازکردن فایل ها
        /// </summary>
        public CSVReader() : this(DelimitedTypes.Comma) { }

        /// <summary>
        /// سازنده کلاس جدید CSV برای بازکردن فایل ها
        /// </summary>
        /// <param name="delimitedType">نوع فایل</param>
        public CSVReader(DelimitedTypes delimitedType)
        {
            DelimitedType = delimitedType;
        }

        /// <summary>
        /// تابع خواندن فایل
        /// </summary>
        /// <param name="path">مسیر فایل</param>
        public DataTable Read(string path)
        {
            return Read(path, true);
        }

        /// <summary>
        /// تابع خواندن فایل
        /// </summary>
        /// <param name="path">مسیر فایل</param>
        /// <param name="hasHeader">آیا در ردیف اول فایل، نام ستون ها قرار دارند</param>
        public DataTable Read(string path, bool hasHeader)
        {
            // A missing file yields null, while an unreadable or badly formatted file yields an
            // empty or partly filled table; callers must handle both.
            if (!File.Exists(path))	// ... Does the file exist?
                return null;

            // Get path components.
            string filePath = Path.GetFullPath(path);
            string fileName = Path.GetFileName(filePath);
            string directoryName = Path.GetDirectoryName(filePath);

            // Create connection string to Text or CSV file.
            string MyFormat;
            // All branches produce "Delimited"; the Jet text driver then takes the actual
            // separator from its own settings, not from this switch.
            switch (DelimitedType)
            {
                case DelimitedTypes.Comma:
                    MyFormat = "Delimited";
                    break;
                case DelimitedTypes.DoubleQuotation:
                    MyFormat = "Delimited";
                    break;
                case DelimitedTypes.TabDelimited:
                    MyFormat = "Delimited";
                    break;
                default:
                    MyFormat = "Delimited";
                    break;
            }

            // Jet treats the folder as the database and each file in it as a table, so Data Source
            // is the directory and the file name becomes the table name.
            string connectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=\"{0}\\\";" + "Extended Properties=\"text;HDR={1};FMT={2}\"", directoryName, (hasHeader ? "Yes" : "No"), MyFormat);

            // A file name that cannot be quoted as a table name is not read.
            if (fileName.IndexOf(']') >= 0)
                return new DataTable();

            // SQL statement to access text files is same as access 
            // database table. Each file in directory is a separate table.
            // Open file.
            string query = "SELECT * FROM [" + fileName + "]";

            // Open connection and read.
            DataTable dataTable = new DataTable();
            // The adapter opens and closes the connection itself during Fill, so no explicit Open
            // call is needed.
            OleDbDataAdapter adapter = new OleDbDataAdapter(query, connectionString);
            try
            {
                // Only InvalidOperationException is swallowed; OleDbException and other failures
                // propagate to the caller.
                adapter.Fill(dataTable);
            }
            catch (InvalidOperationException)
            {	// ... File is not properly formatted.
            }
            finally
            {
                adapter.Dispose();
            }
            return dataTable;
        }
    }
}
