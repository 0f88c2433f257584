/*
 * Downloads a product page, cuts a value, a currency and a date out of its HTML, and stores them
 * in the registry or, for EuroTLX pages, in a database table. aggiornaValoriBorsa puts the fixed
 * site address in front of the relative URL and chooses a parser by path segment. Each parser
 * downloads the page and finds cells with regular expressions and fixed character offsets. It
 * parses numbers and dates with the Italian culture. A result is written only when its value
 * passes the parser's test and its date is no older than General.kNumGGLimite days; the registry
 * is written only in the General.kProdottoSingolo mode. A failed parse is logged together with the
 * text Prodotti.riportaIsin returns for the key.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using System.Globalization;


namespace StockQuote
{
    class downloadValue
    {
        /// <summary>
        /// This fixed 5000 is passed as the fourth argument of every PaginaWEB.downloadWebPage call
        /// here, next to the caller's own timeOut.
        /// </summary>
        const Int32 kRWTimeOut = 5000;

        /// <summary>
        /// Pages are Italian text, such as 12,345 and 25/03/2024, whatever the current culture.
        /// </summary>
        static readonly CultureInfo kCulturaPagine = new CultureInfo("it-IT");

        /// <summary>
        /// Returns true if at least one parser stored a value. The segment tests are independent,
        /// so a URL holding several segments runs several parsers. The site address is put in front
        /// first, so a segment can never sit at index 0, and IndexOf &gt; 0 simply means "present".
        /// A URL with none of the segments returns false and writes no log line.
        /// </summary>
        public static bool aggiornaValoriBorsa(Int32 key, String myURL, Int32 timeOut, Int16 mem)
        {
            bool Ris = false;

            String msgLog;

            myURL = "http://www.borsaitaliana.it" + myURL;

            if (myURL.IndexOf("/etf/") > 0)
            {
                if (tracciatoETF(myURL, key, timeOut, mem) == false)
                {
                    msgLog = "\t" + Prodotti.riportaIsin(key) + " Importazione ETF non riuscita-> key = " + key;
                    Log.scriviLOG(General.pathLOG, msgLog);
                }
                else
                {
                    Ris = true;
                }
            }

            if (myURL.IndexOf("/azioni/") > 0)
            {
                if (tracciatoAZIONI(myURL, key, timeOut, mem) == false)
                {
                    msgLog = "\t" + Prodotti.riportaIsin(key) + " Import. valori per AZIONI non riuscita -> key = " + key;
                    Log.scriviLOG(General.pathLOG, msgLog);
                }
                else
                {
                    Ris = true;
                }

            }

            if (myURL.IndexOf("/obbligazioni/") > 0)
            {
                if (tracciatoOBBLIGAZIONI(myURL, key, timeOut, mem) == false)
                {
                    msgLog = "\t" + Prodotti.riportaIsin(key) + " Import. valori per OBBLIGAZIONI non riuscita -> key = " + key;
                    Log.scriviLOG(General.pathLOG, msgLog);
                }
                else
                {
                    Ris = true;
                }
            }

            // The plain fund segment is tested only when the closed-fund segment is absent.
            if (myURL.IndexOf("/fondi-chiusi/") > 0)
            {
                if (tracciatoFONDICHIUSI(myURL, key, timeOut, mem) == false)
                {
                    msgLog = "\t" + Prodotti.riportaIsin(key) + " Import. valori per FONDI non riuscita -> key = " + key;
                    Log.scriviLOG(General.pathLOG, msgLog);
                }
                else
                {
                    Ris = true;
                }
            }
            else
            {
                if (myURL.IndexOf("/fondi/") > 0)
                {
                    if (tracciatoFONDI(myURL, key, timeOut, mem) == false)
                    {
                        msgLog = "\t" + Prodotti.riportaIsin(key) + " Import. valori per FONDI non riuscita -> key = " + key;
                        Log.scriviLOG(General.pathLOG, msgLog);
                    }
                    else
                    {
                        Ris = true;
                    }
                }
            }

            return Ris;
        }

        /// <summary>
        /// Parses an ETF page. It finds the block from the "Nav" heading to the next &lt;/ul&gt;,
        /// then the &lt;li id="punto"&gt; item inside it. The date text runs from offset 18 to the
        /// last &lt;/b&gt;. The value and currency run from offset 33 to the last &lt;/li&gt;.
        /// Returns true only after a registry write.
        /// </summary>
        private static bool tracciatoETF(String myURL, Int32 key, Int32 timeOut, Int16 memDBReg)
        {

            bool Ris = false;
            String myRegExp = null;
            String myDati = null;
            String myDiv;
            String myMatch;
            Int32 i0;
            Int32 i1;

            String mySubmatch;
            Double myVal = 0;
            Double mypriceValue = 0;
            Double myValoreFinale;
            String myValoreStr;
            String myValuta = null;
            String myDataUpdate;
            String myData1_1;
            String myData2;
            String myAppMat;
            String parInStr = "";

            // A zero key is rejected before any lookup or download.
            if (key == 0) { return false; }
            String myProdIsin = Prodotti.riportaIsin(key);

            // This is the oldest accepted moment: now minus General.kNumGGLimite days, with the
            // time of day kept. Example: at 25/03/2024 10:15 with a limit of 5 it is 20/03/2024
            // 10:15. A quote dated 20/03 (midnight) then fails the later test, and one dated 21/03
            // passes.
            DateTime dtMinimo = DateTime.Now.Subtract(new TimeSpan(General.kNumGGLimite, 0, 0, 0));

            // Keeps only the first 11 characters of the current date-time text in Italian form,
            // then parses them back to get today's date at midnight. For example,
            // "25/03/2024 10:15:00" becomes "25/03/2024 ".
            DateTime dt1 = DateTime.Now;
            string dt1Str = dt1.ToString(kCulturaPagine);
            i0 = 0;
            i1 = 11;
            dt1Str = dt1Str.Substring(i0, i1 - i0);
            dt1 = DateTime.Parse(dt1Str, kCulturaPagine);

            myDati = PaginaWEB.downloadWebPage(key, myURL, timeOut, kRWTimeOut, parInStr);
            myMatch = null;


            mySubmatch = null;
            myDataUpdate = "";

            // The lazy (.|\n)*? group lets the match cross line breaks, because '.' alone does not
            // match '\n'. It stops at the first </ul> after the heading.
            myRegExp = "" + "<div class=" + '"' + "boxnews_gray_te" + '"' + ">Nav</div>" + "((.|\n)*?)" + "</ul>";
            Match m3 = Regex.Match(myDati, myRegExp);

            if (m3.Success)
            {
                myDiv = m3.Value;
                myRegExp = "" + "<li id=" + '"' + "punto" + '"' + ">" + "((.|\n)*?)" + "</ul>";
                // If this inner match fails, m4.Value is empty. LastIndexOf then gives -1, and the
                // Substring calls below throw ArgumentOutOfRangeException instead of returning
                // false.
                Match m4 = Regex.Match(myDiv, myRegExp);


                myMatch = m4.Value;

                i0 = 18;
                i1 = myMatch.LastIndexOf("</b>");
                mySubmatch = myMatch.Substring(i0, i1 - i0);
                myDataUpdate = mySubmatch;

                i0 = 33;
                i1 = myMatch.LastIndexOf("</li>");
                mySubmatch = myMatch.Substring(i0, i1 - i0);


                // Split() with no arguments splits on whitespace. For item text such as "12,345
                // EUR", myPar[0] is the number and myPar[1] the currency; text without whitespace
                // has no myPar[1], and reading it throws.
                String[] myPar = mySubmatch.Split();

                myVal = Convert.ToDouble(myPar[0].Trim(), kCulturaPagine);

                if (myVal > 0)
                {
                    myValoreFinale = myVal;
                }
                else
                {
                    if (mypriceValue > 0)
                    {
                        myValoreFinale = mypriceValue;
                    }
                    else
                    {
                        myValoreFinale = 0;
                    }
                }

                // Default ToString uses the current culture, so under an Italian culture 12.345
                // prints "12,345". The replace turns a decimal comma into a dot, giving "12.345"
                // in either case.
                myValoreStr = myValoreFinale.ToString().Replace(",", ".");

                myValuta = myPar[1].Trim();

                // Currency text that is not exactly three characters long is stored as a single
                // space.
                if (myValuta.Length != 3) myValuta = " ";

                if (myDataUpdate.Length > 0)
                {
                    myAppMat = myDataUpdate;
                }
                else
                {
                    myAppMat = "";
                }

                // With no date text, yesterday is used, taken from the midnight dt1. A run on
                // 25/03/2024 gives 24/03/2024.
                if (myAppMat.Length == 0)
                {
                    TimeSpan y1 = new TimeSpan(1, 0, 0, 0);

                    dt1 = dt1.Subtract(y1);

                    myAppMat = dt1.ToString(kCulturaPagine);


                }


                // Throws FormatException if the cut text is not a valid Italian date; nothing in
                // this method catches it.
                DateTime myDateApp = DateTime.Parse(myAppMat, kCulturaPagine);
                // The MM/dd text is used only as a non-empty check. The dd/MM text is both stored
                // and read back with the same format for the age test.
                myData1_1 = String.Format("{0:MM/dd/yyyy}", myDateApp);
                myData2 = String.Format("{0:dd/MM/yyyy}", myDateApp);

                // myData1_1 comes from a formatted date and is never empty, so in practice only a
                // positive value gates the write.
                if (myData1_1.Length > 0 && myValoreFinale > 0)
                {

                    DateTime dt1_1 = DateTime.ParseExact(myData2.Trim(), "dd/MM/yyyy", CultureInfo.CurrentCulture);


                    // A result of zero or more keeps dates at or after dtMinimo.
                    int riscC = System.DateTime.Compare(dt1_1, dtMinimo);

                    if (riscC == 0 || riscC > 0)
                    {
                        // Only the single-product mode stores anything. In any other mode the
                        // method returns false even for a valid, recent quote, and
                        // aggiornaValoriBorsa then logs a failure.
                        if (memDBReg == General.kProdottoSingolo)
                        {
                            String myPathReg = General.MYAPP_REGISTRY + General.myFolder;
                            myRegistryApp.RegGest myReg = new myRegistryApp.RegGest();

                            // All four values go to the same registry key and overwrite the
                            // previous product's values; "ora" is always cleared. The bool results
                            // of setValue are not checked, so Ris becomes true even if a write
                            // fails.
                            myReg.setValue(myPathReg, "data", myData2);
                            myReg.setValue(myPathReg, "valore", myValoreStr);
                            myReg.setValue(myPathReg, "ora", "");
                            myReg.setValue(myPathReg, "valuta", myValuta);

                            myReg = null;

                            Ris = true;
                        }
                    }

                }
            }

            return Ris;
        }

        /// <summary>
        /// Parses a share page. The first `&lt;td width=20% class="even_ht"&gt;` cell holds the
        /// main value and the second holds its date. The third `&lt;td class="name"&gt;` cell holds
        /// a fallback value, and a later name cell holds the currency. The offsets 30, 17 and 18
        /// equal the lengths of the opening tags `&lt;td width=20% class="even_ht"&gt;`, `&lt;td
        /// class="name"&gt;` and `&lt;td class="name" &gt;`, so each cut starts just after its tag.
        /// </summary>
        private static bool tracciatoAZIONI(String myURL, Int32 key, Int32 timeOut, Int16 memDBReg)
        {
            bool Ris = false;
            bool Ris1 = false;
            String myRegExp = null;
            String myDati = null;
            String myMatch;

            Int32 i0;
            Int32 i1;

            String mySubmatch;
            Double myVal1 = 0;
            Double myVal2 = 0;
            Double myVal1_1 = 0;

            Double myValoreFinale;
            String myValoreStr;
            String myDataUpdate = "";
            String myData1_1;
            String myData2;
            String myAppMat;
            String parInStr = "";

            if (key == 0) { return false; }
            String myProdIsin = Prodotti.riportaIsin(key);

            DateTime dtMinimo = DateTime.Now.Subtract(new TimeSpan(General.kNumGGLimite, 0, 0, 0));


            // This is today's date at midnight, built as in tracciatoETF. It is compared with the
            // page date below.
            DateTime dt1 = DateTime.Now;
            string dt1Str = dt1.ToString(kCulturaPagine);
            i0 = 0;
            i1 = 11;
            dt1Str = dt1Str.Substring(i0, i1 - i0);
            dt1 = DateTime.Parse(dt1Str, kCulturaPagine);

            myDati = PaginaWEB.downloadWebPage(key, myURL, timeOut, kRWTimeOut, parInStr);
            myMatch = null;
            myData1_1 = null;
            myData2 = null;

            myRegExp = "" + "<td width=20% class=" + '"' + "even_ht" + '"' + ">"+
                            "((.|\n)*?)" + "</td>";

            Match m3 = Regex.Match(myDati, myRegExp);
            if (m3.Success)
            {
                myMatch = m3.Value;

                i0 = 30;
                i1 = myMatch.LastIndexOf("</td>");
                mySubmatch = myMatch.Substring(i0, i1 - i0);
                
                // An empty cell becomes "0", so the value then comes from the fallback name cell.
                if (mySubmatch == "") mySubmatch = "0";

                
                myVal1 = Convert.ToDouble(mySubmatch, kCulturaPagine);

                Ris1 = true;
            }

            // Without the first value cell the page counts as unusable: false is returned with no
            // write, and the caller logs it.
            if (Ris1 == false) return false;

            m3 = m3.NextMatch();
            if (m3.Success)
            {
                myMatch = m3.Value;

                i0 = 30;
                i1 = 38;
                // Takes exactly the eight characters after the opening tag as the date text. A
                // match too short for that throws here, before the try starts.
                mySubmatch = myMatch.Substring(i0, i1 - i0);


                try
                {
                    DateTime myData = DateTime.Parse(mySubmatch, kCulturaPagine);
                    // A page date equal to today is replaced by yesterday's date, and dt1 also
                    // moves back one day. Example: a run on 25/03/2024 on a page showing
                    // 25/03/2024 stores 24/03/2024.
                    if (myData == dt1)
                    {
                        TimeSpan y1 = new TimeSpan(1, 0, 0, 0);

                        dt1 = dt1.Subtract(y1);

                        mySubmatch = dt1.ToString(kCulturaPagine);


                    }
                }
                catch (Exception err)
                {
                    // An unparseable date leaves empty text, which later falls back to yesterday.
                    mySubmatch = "";
                }
                finally
                {
                    // The finally block copies whatever the try or catch left. Without a second
                    // cell, myDataUpdate stays "".
                    myDataUpdate = mySubmatch;

                }

            }



            myVal1_1 = 0;

            myRegExp = "" + "<td class=" + '"' + "name" + '"' + ">" +
                                       "((.|\n)*?)" + "</td>";
            Match m7 = Regex.Match(myDati, myRegExp);
            if (m7.Success)
            {

                // Two NextMatch calls move from the first to the third name cell. Its value is
                // used only when the main value is not positive.
                m7 = m7.NextMatch();
                m7 = m7.NextMatch();
                myMatch = m7.Value;

                i0 = 17;
                i1 = myMatch.LastIndexOf("</td>");
                mySubmatch = myMatch.Substring(i0, i1 - i0);

                if (mySubmatch == "") mySubmatch = "0";

                myVal2 = Convert.ToDouble(mySubmatch, kCulturaPagine);

                // The currency is looked for first in cells written with a space before '>', using
                // the 18-character tag. When none exists, the code returns to the plain name cells
                // and skips thirteen to reach the fourteenth. With the NextMatch below, it reads
                // the fifteenth at offset 17.
                myRegExp = "" + "<td class=" + '"' + "name" + '"' + " >" +
                                       "((.|\n)*?)" + "</td>";
                m7 = Regex.Match(myDati, myRegExp);
                i0 = 18;

                if (m7.Success == false)
                {

                    myRegExp = "" + "<td class=" + '"' + "name" + '"' + ">" +
                                        "((.|\n)*?)" + "</td>";
                    m7 = Regex.Match(myDati, myRegExp);

                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    

                    i0 = 17;

                }
                // In both cases one more NextMatch runs before the read, so the currency comes
                // from the cell after the matched one. If that cell is missing, its empty Value
                // makes Substring throw.
                if (m7.Success)
                {

                    m7 = m7.NextMatch();
                    myMatch = m7.Value;

                    i1 = myMatch.LastIndexOf("</td>");
                    mySubmatch = myMatch.Substring(i0, i1 - i0);
                }


                // When no currency cell was matched, mySubmatch still holds the fallback value
                // cell's text. That text goes through the same three-character test.
                String myValuta1 = mySubmatch;

                // The main value is used when positive, otherwise the fallback when positive,
                // otherwise 0, which blocks the write.
                if (myVal1 > 0)
                {
                    myVal1_1 = myVal1;
                }
                else
                {
                    if (myVal2 > 0)
                    {
                        myVal1_1 = myVal2;
                    }
                }



                myValoreFinale = myVal1_1;

                myValoreStr = myValoreFinale.ToString().Replace(",", ".");



                if (myValuta1.Length != 3) myValuta1 = " ";




                // Empty date text, from a missing second cell or a failed parse, means yesterday;
                // a run on 25/03/2024 stores 24/03/2024.
                if (myDataUpdate.Length > 0)
                {
                    myAppMat = myDataUpdate;
                }
                else
                {
                    TimeSpan y1 = new TimeSpan(1, 0, 0, 0);

                    dt1 = dt1.Subtract(y1);

                    myAppMat = dt1.ToString(kCulturaPagine);
                }
                DateTime myDateApp = DateTime.Parse(myAppMat, kCulturaPagine);
                myData1_1 = String.Format("{0:MM/dd/yyyy}", myDateApp);
                myData2 = String.Format("{0:dd/MM/yyyy}", myDateApp);

                // This is the same recency test and registry write as in tracciatoETF, fed with
                // the share value and currency.
                if (myData1_1.Length > 0 && myValoreFinale > 0)
                {

                    DateTime dt1_1 = DateTime.ParseExact(myData2.Trim(), "dd/MM/yyyy", CultureInfo.CurrentCulture);


                    int riscC = System.DateTime.Compare(dt1_1, dtMinimo);

                    if (riscC == 0 || riscC > 0)
                    {
                        if (memDBReg == General.kProdottoSingolo)
                        {
                            String myPathReg = General.MYAPP_REGISTRY + General.myFolder;
                            myRegistryApp.RegGest myReg = new myRegistryApp.RegGest();

                            myReg.setValue(myPathReg, "data", myData2);
                            myReg.setValue(myPathReg, "valore", myValoreStr);
                            myReg.setValue(myPathReg, "ora", "");
                            myReg.setValue(myPathReg, "valuta", myValuta1);

                            myReg = null;

                            Ris = true;
                        }
                    }

                }
            }

            return Ris;
        }

        /// <summary>
        /// Parses a bond page with the same steps, offsets and fallbacks as tracciatoAZIONI. Only
        /// the log text in aggiornaValoriBorsa differs.
        /// </summary>
        private static bool tracciatoOBBLIGAZIONI(String myURL, Int32 key, Int32 timeOut, Int16 memDBReg)
        {
            bool Ris = false;
            bool Ris1 = false;

            String myRegExp = null;
            String myDati = null;
            String myMatch;

            Int32 i0;
            Int32 i1;

            String mySubmatch;
            Double myVal1 = 0;
            Double myVal2 = 0;
            Double myVal1_1 = 0;

            Double myValoreFinale;
            String myValoreStr;
            String myDataUpdate = "";
            String myData1_1;
            String myData2;
            String myAppMat;
            String parInStr = "";


            if (key == 0) { return false; }
            String myProdIsin = Prodotti.riportaIsin(key);

            DateTime dtMinimo = DateTime.Now.Subtract(new TimeSpan(General.kNumGGLimite, 0, 0, 0));


            DateTime dt1 = DateTime.Now;
            string dt1Str = dt1.ToString(kCulturaPagine);
            i0 = 0;
            i1 = 11;
            dt1Str = dt1Str.Substring(i0, i1 - i0);
            dt1 = DateTime.Parse(dt1Str, kCulturaPagine);

            myDati = PaginaWEB.downloadWebPage(key, myURL, timeOut, kRWTimeOut, parInStr);
            myMatch = null;
            myData1_1 = null;
            myData2 = null;

            myRegExp = "" + "<td width=20% class=" + '"' + "even_ht" + '"' + ">" +
                            "((.|\n)*?)" + "</td>";

            Match m3 = Regex.Match(myDati, myRegExp);
            if (m3.Success)
            {
                myMatch = m3.Value;

                i0 = 30;
                i1 = myMatch.LastIndexOf("</td>");
                mySubmatch = myMatch.Substring(i0, i1 - i0);

                if (mySubmatch == "") mySubmatch = "0";

                myVal1 = Convert.ToDouble(mySubmatch, kCulturaPagine);

                Ris1 = true;
            }

            // With no first even_ht cell, false is returned before any date or name cell is read.
            if (Ris1 == false) return false;

            m3 = m3.NextMatch();
            if (m3.Success)
            {
                myMatch = m3.Value;

                i0 = 30;
                i1 = 38;
                mySubmatch = myMatch.Substring(i0, i1 - i0);


                try
                {
                    DateTime myData = DateTime.Parse(mySubmatch, kCulturaPagine);
                    // A page date equal to today is stored as yesterday, as for shares.
                    if (myData == dt1)
                    {
                        TimeSpan y1 = new TimeSpan(1, 0, 0, 0);

                        dt1 = dt1.Subtract(y1);

                        mySubmatch = dt1.ToString(kCulturaPagine);


                    }
                }
                catch (Exception err)
                {
                    mySubmatch = "";
                }
                finally
                {
                    myDataUpdate = mySubmatch;

                }
            }



            myVal1_1 = 0;

            myRegExp = "" + "<td class=" + '"' + "name" + '"' + ">" +
                                       "((.|\n)*?)" + "</td>";
            Match m7 = Regex.Match(myDati, myRegExp);
            if (m7.Success)
            {

                // The third name cell gives the fallback value, used only when the first value is
                // not positive.
                m7 = m7.NextMatch();
                m7 = m7.NextMatch();
                myMatch = m7.Value;

                i0 = 17;
                i1 = myMatch.LastIndexOf("</td>");
                mySubmatch = myMatch.Substring(i0, i1 - i0);

                if (mySubmatch == "") mySubmatch = "0";

                myVal2 = Convert.ToDouble(mySubmatch, kCulturaPagine);

                myRegExp = "" + "<td class=" + '"' + "name" + '"' + " >" +
                                       "((.|\n)*?)" + "</td>";
                // The spaced tag is tried first; otherwise the fifteenth plain name cell gives the
                // currency, as in tracciatoAZIONI.
                m7 = Regex.Match(myDati, myRegExp);
                i0 = 18;

                if (m7.Success == false)
                {

                    myRegExp = "" + "<td class=" + '"' + "name" + '"' + ">" +
                                        "((.|\n)*?)" + "</td>";
                    m7 = Regex.Match(myDati, myRegExp);

                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();
                    m7 = m7.NextMatch();


                    i0 = 17;

                }
                if (m7.Success)
                {

                    m7 = m7.NextMatch();
                    myMatch = m7.Value;

                    i1 = myMatch.LastIndexOf("</td>");
                    mySubmatch = myMatch.Substring(i0, i1 - i0);
                }


                String myValuta1 = mySubmatch;

                // Zero in both cells leaves 0, and the positive-value test below skips the write.
                if (myVal1 > 0)
                {
                    myVal1_1 = myVal1;
                }
                else
                {
                    if (myVal2 > 0)
                    {
                        myVal1_1 = myVal2;
                    }
                }



                myValoreFinale = myVal1_1;

                myValoreStr = myValoreFinale.ToString().Replace(",", ".");



                if (myValuta1.Length != 3) myValuta1 = " ";




                // Without a page date, yesterday's date is stored.
                if (myDataUpdate.Length > 0)
                {
                    myAppMat = myDataUpdate;
                }
                else
                {
                    TimeSpan y1 = new TimeSpan(1, 0, 0, 0);

                    dt1 = dt1.Subtract(y1);

                    myAppMat = dt1.ToString(kCulturaPagine);
                }
                DateTime myDateApp = DateTime.Parse(myAppMat, kCulturaPagine);
                myData1_1 = String.Format("{0:MM/dd/yyyy}", myDateApp);
                myData2 = String.Format("{0:dd/MM/yyyy}", myDateApp);

                if (myData1_1.Length > 0 && myValoreFinale > 0)
                {

                    DateTime dt1_1 = DateTime.ParseExact(myData2.Trim(), "dd/MM/yyyy", CultureInfo.CurrentCulture);


                    int riscC = System.DateTime.Compare(dt1_1, dtMinimo);

                    // Dates at or after dtMinimo are written, and only in single-product mode.
                    if (riscC == 0 || riscC > 0)
                    {
                        if (memDBReg == General.kProdottoSingolo)
                        {
                            String myPathReg = General.MYAPP_REGISTRY + General.myFolder;
                            myRegistryApp.RegGest myReg = new myRegistryApp.RegGest();

                            myReg.setValue(myPathReg, "data", myData2);
                            myReg.setValue(myPathReg, "valore", myValoreStr);
                            myReg.setValue(myPathReg, "ora", "");
                            myReg.setValue(myPathReg, "valuta", myValuta1);

                            myReg = null;

                            Ris = true;
                        }
                    }

                }
            }

            return Ris;
        }

        /// <summary>
        /// Parses a closed-fund page. The first even_ht cell gives the value, and the text before
        /// the last '-' in the second gives the date. The currency is always "EUR". The write
        /// depends on non-empty value text rather than a positive value, so a parsed 0 is still
        /// stored.
        /// </summary>
        private static bool tracciatoFONDICHIUSI(String myURL, Int32 key, Int32 timeOut, Int16 memDBReg)
        {
            bool Ris = false;
            String myRegExp = null;
            String myDati = null;
            String myMatch;
            Int32 i0;
            Int32 i1;

            String mySubmatch;
            Double myVal1 = 0;

            String myValuta = null;
            String myValoreStr;
            String mySubMatch_2;
            String myDataUpdate;
            String myData1_1;
            String myData2;
            String myAppMat;
            String parInStr = "";


            if (key == 0) { return false; }
            String myProdIsin = Prodotti.riportaIsin(key);

            DateTime dtMinimo = DateTime.Now.Subtract(new TimeSpan(General.kNumGGLimite, 0, 0, 0));


            DateTime dt1 = DateTime.Now;
            string dt1Str = dt1.ToString(kCulturaPagine);
            i0 = 0;
            i1 = 11;
            dt1Str = dt1Str.Substring(i0, i1 - i0);
            dt1 = DateTime.Parse(dt1Str, kCulturaPagine);


            myDati = PaginaWEB.downloadWebPage(key, myURL, timeOut, kRWTimeOut, parInStr);
            myMatch = null;
            mySubMatch_2 = "0";
            myData1_1 = null;
            myData2 = null;

            myRegExp = "" + "<td width=20% class=" + '"' + "even_ht" + '"' + ">" +
                            "((.|\n)*?)" + "</td>";
            Match m3 = Regex.Match(myDati, myRegExp);
            if (m3.Success)
            {
                myMatch = m3.Value;

                // Adding 9 skips `even_ht">`: seven letters, the closing quote and '>'. The cut
                // therefore starts just after the tag however the attributes before it are laid
                // out.
                i0 = myMatch.IndexOf("even_ht") + 9;
                i1 = myMatch.LastIndexOf("</td>");
                mySubmatch = myMatch.Substring(i0, i1 - i0);


                if (mySubmatch.Trim() == "")
                {
                    myValoreStr = "";
                }
                else
                {
                    myVal1 = Convert.ToDouble(mySubmatch, kCulturaPagine);


                    myAppMat = myVal1.ToString();

                    myValoreStr = myAppMat.Replace(",", ".");

                }

                mySubMatch_2 = "EUR";
                myValuta = mySubMatch_2;

                // If there is no second cell, mySubmatch still holds the value text, and the date
                // parse below runs on that text.
                m3 = m3.NextMatch();
                if (m3.Success)
                {
                    myMatch = m3.Value;

                    i0 = myMatch.IndexOf("even_ht") + 9;
                    // A cell without '-' gives -1 here, and Substring throws.
                    i1 = myMatch.LastIndexOf("-");
                    mySubmatch = myMatch.Substring(i0, i1 - i0).Trim();
                }



                try
                {
                    DateTime myData = DateTime.Parse(mySubmatch, kCulturaPagine);
                    // A date equal to today is replaced by yesterday's date text.
                    if (myData == dt1)
                    {
                        TimeSpan y1 = new TimeSpan(1, 0, 0, 0);

                        dt1 = dt1.Subtract(y1);

                        mySubmatch = dt1.ToString(kCulturaPagine);


                    }
                }
                catch (Exception err)
                {
                    mySubmatch = "";
                }
                finally
                {
                    myDataUpdate = mySubmatch;

                }

                // The date text is parsed again to build both formats. On failure both strings are
                // empty, and the Length test below blocks the write.
                try
                {
                    DateTime myDate1 = DateTime.Parse(mySubmatch, kCulturaPagine);
                    myData1_1 = String.Format("{0:MM/dd/yyyy}", myDate1);
                    myData2 = String.Format("{0:dd/MM/yyyy}", myDate1);
                    
                }
                catch (Exception err)
                {
                    myData2 = "";
                    myData1_1 = "";
                }
                

                // Both the date and the value must be non-empty. ParseExact reads back the dd/MM
                // text in the same culture that produced it.
                if (myData1_1.Length > 0 && myValoreStr.Length > 0)
                {

                    DateTime dt1_1 = DateTime.ParseExact(myData2.Trim(), "dd/MM/yyyy", CultureInfo.CurrentCulture);


                    int riscC = System.DateTime.Compare(dt1_1, dtMinimo);

                    if (riscC == 0 || riscC > 0)
                    {
                        if (memDBReg == General.kProdottoSingolo)
                        {
                            String myPathReg = General.MYAPP_REGISTRY + General.myFolder;
                            myRegistryApp.RegGest myReg = new myRegistryApp.RegGest();

                            myReg.setValue(myPathReg, "data", myData2);
                            myReg.setValue(myPathReg, "valore", myValoreStr);
                            myReg.setValue(myPathReg, "ora", "");
                            myReg.setValue(myPathReg, "valuta", myValuta);

                            myReg = null;

                            Ris = true;
                        }
                    }

                }
            }


            return Ris;
        }

        /// <summary>
        /// Parses a fund page from plain `&lt;td&gt;` cells. The first gives the value, and offset
        /// 4 is the length of `&lt;td&gt;`. The third gives the date. The first `&lt;td
        /// class="name"&gt;` cell gives the currency with no length check. There is no
        /// today-to-yesterday shift and no try here, so bad number or date text throws to the
        /// caller.
        /// </summary>
        private static bool tracciatoFONDI(String myURL, Int32 key, Int32 timeOut, Int16 memDBReg)
        {
            bool Ris = false;
            String myRegExp = null;
            String myDati = null;
            String myMatch;
            Int32 i0;
            Int32 i1;

            String mySubmatch;
            Double myVal1 = 0;

            String myValoreStr;
            String myValuta = null;
            String myData1_1;
            String myData2;
            String myAppMat;
            String parInStr = "";


            if (key == 0) { return false; }
            String myProdIsin = Prodotti.riportaIsin(key);

            DateTime dtMinimo = DateTime.Now.Subtract(new TimeSpan(General.kNumGGLimite, 0, 0, 0));


            
            myDati = PaginaWEB.downloadWebPage(key, myURL, timeOut, kRWTimeOut, parInStr);
            myMatch = null;
            myData1_1 = null;
            myData2 = null;

            myRegExp = "" + "<td>" + "((.|\n)*?)" + "</td>";
            Match m3 = Regex.Match(myDati, myRegExp);
            if (m3.Success)
            {
                myMatch = m3.Value;

                i0 = 4;
                i1 = myMatch.LastIndexOf("</td>");
                mySubmatch = myMatch.Substring(i0, i1 - i0);



                // Throws FormatException when the first cell is not an Italian number.
                myVal1 = Convert.ToDouble(mySubmatch, kCulturaPagine);


                myAppMat = myVal1.ToString();

                myValoreStr = myAppMat.Replace(",", ".");


                myRegExp = "" + "<td class=" + '"' + "name" + '"' + ">" +
                                       "((.|\n)*?)" + "</td>";
                m3 = Regex.Match(myDati, myRegExp);
                if (m3.Success)
                {
                    myMatch = m3.Value;

                    i0 = 17;
                    i1 = myMatch.LastIndexOf("</td>");
                    mySubmatch = myMatch.Substring(i0, i1 - i0);
                }

                // With no name cell, myValuta receives the value cell's text.
                myValuta = mySubmatch;


                myRegExp = "" + "<td>" + "((.|\n)*?)" + "</td>";
                m3 = Regex.Match(myDati, myRegExp);
                if (m3.Success)
                {
                    // Two NextMatch calls move from the first `<td>` cell to the third.
                    m3 = m3.NextMatch();
                    m3 = m3.NextMatch();
                    myMatch = m3.Value;

                    i0 = 4;
                    i1 = myMatch.LastIndexOf("</td>");
                    mySubmatch = myMatch.Substring(i0, i1 - i0);
                }

                // Parsing the date throws if the third cell is not a valid Italian date.
                DateTime myDate1 = DateTime.Parse(mySubmatch, kCulturaPagine);
                myData1_1 = String.Format("{0:MM/dd/yyyy}", myDate1);
                myData2 = String.Format("{0:dd/MM/yyyy}", myDate1);

                // Only a positive value with a date at or after dtMinimo is written.
                if (myData1_1.Length > 0 && myVal1 > 0)
                {

                    DateTime dt1_1 = DateTime.ParseExact(myData2.Trim(), "dd/MM/yyyy", CultureInfo.CurrentCulture);


                    int riscC = System.DateTime.Compare(dt1_1, dtMinimo);

                    if (riscC == 0 || riscC > 0)
                    {
                        if (memDBReg == General.kProdottoSingolo)
                        {
                            String myPathReg = General.MYAPP_REGISTRY + General.myFolder;
                            myRegistryApp.RegGest myReg = new myRegistryApp.RegGest();

                            myReg.setValue(myPathReg, "data", myData2);
                            myReg.setValue(myPathReg, "valore", myValoreStr);
                            myReg.setValue(myPathReg, "ora", "");
                            myReg.setValue(myPathReg, "valuta", myValuta);

                            myReg = null;

                            Ris = true;
                        }
                    }

                }
            }



            return Ris;
        }

        /// <summary>
        /// Downloads a EuroTLX page and hands the HTML to tracciatoEuroTLXBOOK, logging a failed
        /// parse or save. myURL is used exactly as given, with no site prefix. An empty download
        /// returns false with no log line.
        /// </summary>
        public static bool aggiornaValoriEuroTLXBOOK(Int32 key, String myURL, Int32 timeOut)
        {
            bool Ris = false;
            String myHTML;

            myHTML = PaginaWEB.downloadWebPage(key, myURL, timeOut, kRWTimeOut, "");

            if (myHTML.Length > 0)
            {
                if (tracciatoEuroTLXBOOK(myHTML, key) == false)
                {
                    String msgLog; 
                    msgLog = "\t" + Prodotti.riportaIsin(key) + " Importazione EuroTLX non riuscita-> key = " + key;
                    Log.scriviLOG(General.pathLOG, msgLog);
                }
                else
                {
                    Ris = true;
                }
            }
            return Ris;
        }

        /// <summary>
        /// Parses the "Dati ultimo contratto" table. Its first col2-2 cell is the price, and its
        /// third cell holds the date and time, split at the last '-'. Writes them to the
        /// ProdottiTMP row for key through General.strConn. Returns true once ExecuteNonQuery
        /// finishes without an exception.
        /// </summary>
        public static bool tracciatoEuroTLXBOOK(String myHTML, Int32 key)
        {
            OleDbConnection cn = null;
            OleDbCommand cmd;

            Boolean Ris = false;
            String myRegEx;
            
            String myBlock;
            
            Int32 i0;
            Int32 i1;

            String mySubBlock;
            String myValUpload = " ";
            Double myValUpload_1 = 0;
            String myDataUpload = null;
            String myOraUpload = null;

            String mySql;

            String myDtStr;
            DateTime myDt;

            myDtStr = DateTime.Now.ToString(kCulturaPagine);

            i0 = 0;
            i1 = 11;
            myDtStr = myDtStr.Substring(i0, i1 - i0);

            myDt = DateTime.Parse(myDtStr, kCulturaPagine);



            myRegEx = "<thead><tr><th colspan='2'>Dati ultimo contratto</th></tr></thead>((.|\\n)*?)</table>";
            // IgnoreCase matches the heading whatever its letter case. "\\n" in this normal string
            // reaches the regex as the escape \n.
            Match m1 = Regex.Match(myHTML, myRegEx, RegexOptions.IgnoreCase);

             CultureInfo info = new CultureInfo("it-IT");



            if (m1.Success)
            {
                myBlock = m1.Value;

                myRegEx = "<td class='col2-2'((.|\\n)*?)</td>";
                Match m2 = Regex.Match(myBlock, myRegEx, RegexOptions.IgnoreCase);
                if (m2.Success)
                {
                    myBlock = m2.Value;



                    // Adding 8 skips `col2-2'>`: the six-character class name, the closing
                    // apostrophe and '>'. The search uses it-IT comparison and ignores case.
                    i0 = info.CompareInfo.IndexOf(myBlock, "col2-2", CompareOptions.IgnoreCase) + 8;

                    i1 = info.CompareInfo.LastIndexOf(myBlock, "</td>", CompareOptions.IgnoreCase);

                    mySubBlock = myBlock.Substring(i0, i1 - i0).Trim();

                    myValUpload = mySubBlock;

                   // Dots become commas before conversion, which reads them as the Italian
                   // decimal comma. The raw text is kept separately for ValoreText.
                   if (General.myIsNumeric(mySubBlock))
                    {
                        // Example: "101.25" becomes "101,25", which the Italian culture parses as
                        // 101.25.
                        mySubBlock = mySubBlock.Replace(".", ",");

                        myValUpload_1 = Convert.ToDouble(mySubBlock, info);

                    }
                    else
                    {
                        // Text that is not a number gives 0, which blocks the database update
                        // below.
                        myValUpload_1 = 0;
                    }

                    // Data
                    m2 = m2.NextMatch();
                    // Two NextMatch calls reach the third col2-2 cell. Text such as "25/03/2024 -
                    // 17:35:10" splits at the last '-' into "25/03/2024" and "17:35:10".
                    m2 = m2.NextMatch();
                    myBlock = m2.Value;

                    i0 = info.CompareInfo.IndexOf(myBlock, "col2-2", CompareOptions.IgnoreCase) + 8;
                    i1 = info.CompareInfo.LastIndexOf(myBlock, "</td>", CompareOptions.IgnoreCase);
                    mySubBlock = myBlock.Substring(i0, i1 - i0).Trim();

                    i0 = 0;
                    i1 = mySubBlock.LastIndexOf("-");
                    myDataUpload = mySubBlock.Substring(i0, i1 - i0).Trim();

                    // Invalid text becomes a single space. That passes the Length test below but
                    // fails DateTime.Parse inside the try, so the update is skipped and false is
                    // returned.
                    if (General.myIsDateHour(myDataUpload, CultureInfo.CreateSpecificCulture("it-IT")) == false)
                    {
                        myDataUpload = " ";
                    }


                    i0 = mySubBlock.LastIndexOf("-") + 1;
                    i1 = mySubBlock.Length;
                    myOraUpload = mySubBlock.Substring(i0, i1 - i0).Trim();

                    if (General.myIsDateHour(myOraUpload, CultureInfo.CreateSpecificCulture("it-IT")) == false)
                    {
                        myOraUpload = " ";
                    }

                }
            }


            // The value test comes first. When no block or cell matched, the value is still 0, and
            // short-circuiting keeps the null date and time strings from being read.
            if (myValUpload_1 > 0 && myDataUpload.Length > 0 && myOraUpload.Length > 0)
            {
                // OleDb binds ? placeholders by position, not by the @ names, so the Add calls
                // below must keep the order of the ?s. The integer key is joined into the text,
                // and DA is set to the literal "TLX".
                mySql = "UPDATE ProdottiTMP SET valore = ?" +
                         "," + " " + "ValoreText = ?" +
                         "," + " " + "Data = ?" +
                         "," + " " + "Ora = ?" +
                         ", DA = " + '"' + "TLX" + '"' +
                         " "  + "WHERE key = " + key;
                cn = new OleDbConnection(General.strConn);
                // Open sits outside the try, so a connection failure reaches the caller instead of
                // returning false.
                cn.Open();

                try
                {

                    cmd = null;

                    cmd = cn.CreateCommand();

                    cmd.CommandText = mySql;
                    cmd.Parameters.AddWithValue("@valore", myValUpload_1);
                    cmd.Parameters.AddWithValue("@valoreText", myValUpload);
                    cmd.Parameters.Add("@data", OleDbType.Date).Value = DateTime.Parse(myDataUpload, info);
                    // The time is stored as 30/12/1899, the zero date of OLE Automation dates,
                    // plus the parsed time of day. For example, "17:35:10" becomes 30/12/1899
                    // 17:35:10.
                    cmd.Parameters.Add("@ora", OleDbType.Date).Value = new DateTime(1899, 12, 30).Add(DateTime.Parse(myOraUpload, info).TimeOfDay);

                    cmd.ExecuteNonQuery(); cmd.Dispose();

                    // This is true once ExecuteNonQuery returns, even if no row has this key.
                    Ris = true;
                }
                catch (Exception err)
                { }


                // Closing after the try/catch releases the connection whether the update succeeded
                // or threw.
                cn.Close(); cn.Dispose();

            }




                return Ris;
        }
    }
}
