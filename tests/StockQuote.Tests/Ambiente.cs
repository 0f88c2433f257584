using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

// The program's state is static (General, Program's link fields), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StockQuote.Tests
{
    /// <summary>
    /// The setting each test starts from: a temporary folder holding the registry (MONO_REGISTRY_PATH),
    /// a new Prodotti.mdb made from Prodotti.sql, the log, and the pages of the quote site stand-in,
    /// which is the web proxy. The Italian culture is the one the parsers read pages in.
    /// </summary>
    public abstract class Ambiente
    {
        protected const string BORSA = "http://www.borsaitaliana.it";
        protected const string CARTELLA_REG = "StockQuoteTest";

        protected static readonly string cartella = Path.Combine(Path.GetTempPath(), "StockQuoteTest-" + Guid.NewGuid().ToString("N"));
        protected static readonly string pathDB = Path.Combine(cartella, "Prodotti.mdb");
        protected static readonly QuoteSite.QuoteSite sito;

        static Ambiente()
        {
            Directory.CreateDirectory(cartella);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(cartella, "registry"));
            sito = new QuoteSite.QuoteSite(Path.Combine(cartella, "pages"), 0);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + sito.Port);
        }

        protected Ambiente()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
            General.myFolder = CARTELLA_REG;
            General.pathLOG = Path.Combine(cartella, "StockQuoteLOG.txt");
            General.strConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathDB + ";";
            File.Delete(General.pathLOG);
            File.Delete(pathDB);
            sql(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Prodotti.sql")));
            azzeraRegistro(CARTELLA_REG);
        }

        protected static void azzeraRegistro(string cartellaReg)
        {
            foreach (string nome in new[] { "key", "data", "valore", "valuta" })
            {
                new myRegistryApp.RegGest().deleteValue(General.MYAPP_REGISTRY + cartellaReg, nome);
            }
        }

        protected static void sql(string comando)
        {
            using (SqliteConnection cn = new SqliteConnection("Data Source=" + pathDB))
            {
                cn.Open();
                using (SqliteCommand cmd = new SqliteCommand(comando, cn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Puts a page where the quote site stand-in serves it for url.</summary>
        protected static void pagina(string url, string html)
        {
            Uri uri = new Uri(url);
            string file = Path.Combine(cartella, "pages", uri.Host, uri.AbsolutePath.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, html);
        }

        protected static string registro(string cartellaReg, string nome)
        {
            return new myRegistryApp.RegGest().getValue(General.MYAPP_REGISTRY + cartellaReg, nome);
        }

        protected static string log()
        {
            return File.Exists(General.pathLOG) ? File.ReadAllText(General.pathLOG) : "";
        }

        /// <summary>An ETF page with its Nav box, quoting 12,345 EUR on the date given.</summary>
        protected static string paginaETF(string data)
        {
            return "<div class=\"boxnews_gray_te\">Nav</div>\n<ul><li id=\"punto\"><b>" + data + "</b> 12,345 EUR</li></ul>";
        }

        protected static string giorno(int giorniFa, string formato)
        {
            return DateTime.Today.AddDays(-giorniFa).ToString(formato);
        }
    }
}
