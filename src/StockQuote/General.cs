namespace StockQuote
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Classe contenente utility di uso generale
    /// </summary>
    public class General
    {
        /// <summary>
        /// Password per accedere al file database
        /// </summary>
        public const string psw = "<DB_PASSWORD>";

        /// <summary>
        /// Indica nel registry la directory da cui prendere i parametri iniziali
        /// </summary>
        public const string MYAPP_REGISTRY = "SOFTWARE\\STOCK\\";
        /// <summary>
        /// Per aggiornamento Links...
        /// </summary>
        public const short kLinkB = 0;
        /// <summary>
        /// These three values are the case labels in Prodotti.riportaPrimaKeyLink, which picks the
        /// link column from them; changing them changes which column is read.
        /// </summary>
        public const short kLinkF = 1;
        public const short kLinkS = 2;

        /// <summary>
        /// Per la tipologia dei file da scaricare...
        /// </summary>
        public const short kAZIONI = 1;
        /// <summary>
        /// Contiene il numero di fondi, ETF, Certificati e Hedge Fund
        /// </summary>
        public const short kFITA = 3;
        /// <summary>
        /// Contiene ETF
        /// </summary>
        public const short kETF = 2;
        /// <summary>
        /// Define FEA ...e tipi 4 varie
        /// </summary>
        public const short kFEA = 5;
        /// <summary>
        /// Operazione vecchia sul DB
        /// </summary>
        public const short kProdotti = 0;
        /// <summary>
        /// Operazione da WEB
        /// </summary>
        public const short kProdottiWEB = 1;
        /// <summary>
        /// Valore momentaneo, non desiderato
        /// </summary>
        public const short kProdottoSingolo = 2;

        /// <summary>
        /// Numero limite di giorni oltre il quale i dati web non possono essere utilizzati
        /// </summary>
        public const short kNumGGLimite = 7;

        /// <summary>
        /// The value is turned into text using the invariant culture and then parsed with
        /// NumberStyles.Any, so "1,234.5" passes while "1.234,5" fails whatever the machine culture
        /// is.
        /// </summary>
        public static bool myIsNumeric(object expression)
        {
            if (expression == null)
                return false;

            double number;
            return Double.TryParse(Convert.ToString(expression, System.Globalization.CultureInfo.InvariantCulture),
                                   System.Globalization.NumberStyles.Any,
                                   System.Globalization.NumberFormatInfo.InvariantInfo,
                                   out number);

        }
        /// <summary>
        /// Parsing uses the culture passed in, so "13/02/2012" counts as a date under it-IT but not
        /// under en-US; null always gives false.
        /// </summary>
        public static bool myIsDateHour(String s, CultureInfo myCi)
        {
            bool isDate = false;
            if (s != null)
            {
                DateTime dt;
                DateTimeStyles styles = DateTimeStyles.None;
            if (DateTime.TryParse(s, myCi, styles, out dt))
                {
                    isDate = true;
                }
                else
                {
                    isDate = false;
                }
            }
            return isDate;
        }
        /// <summary>
        /// Salva il percorso di sistema
        /// </summary>
        public static string pathSystem = Environment.CurrentDirectory + @"\";
        /// <summary>
        /// Salva la directory del database es ActA
        /// </summary>
        public static string myFolder = "";
        /// <summary>
        /// Testata di LOG
        /// </summary>
        public static string testata = "StockQuote -- 0.1.6 del 06/06/2012\n";
        /// <summary>
        /// Nome del Database
        /// </summary>
        public static string nomeDB = "Prodotti.mdb";
        /// <summary>
        /// Il percorso assoluto del database...
        /// </summary>
        public static string pathDB = pathSystem + nomeDB;
        /// <summary>
        /// ...la stringa di connessione ...password definita sopra
        /// </summary>
        public static string strConn = "Provider=Microsoft.Jet.OLEDB.4.0;" +
                 "Data Source=" + pathDB + ";" +
                 "Persist Security Info=False;" +
                 "Jet OLEDB:Database Password=" + psw;
        /// <summary>
        /// Percorso del LOG
        /// </summary>
        public static string pathLOG = pathSystem + "StockQuoteLOG.txt";
        //Variabile pubblica che contiene il proxy da usare
        public static string myProxy=null;
    }

}
