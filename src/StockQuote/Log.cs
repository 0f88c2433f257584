using System;
using System.IO;

namespace StockQuote
{
    class Log
    {


        //
        // Scrive le operazioni svolte su file di log
        //

        public static void scriviLOG(string path, string message)
        {
            // AppendText creates the file if it is missing. Each line is prefixed with the time
            // only, with no date.
            StreamWriter sw = File.AppendText(path);
            sw.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " - " + message);
            sw.Close();
            sw.Dispose();
        }
        
    }
}
