namespace StockQuote
{
    using System;
    using System.IO;
    using System.Net;

    /// <summary>
    /// Tutte le funzioni sulla web page
    /// </summary>
    static class PaginaWEB
    {
        /// <summary>
        /// Funzione che carica pagina web ed estrae tutto il testo
        /// </summary>
        /// <param name="key">Identifica la chiave dell'array, a cui associare, il file per avere la possibilità di loggare errore</param>
        /// <param name="url">Indirizzo da inspezionare</param>
        /// <param name="timeOut">time out in millisecondi per le operazioni di scaricamento della pagina (energia all'avvio)</param>
        /// <param name="rwTimeOut">rwTimeout nella richiesta di risposta dopo la Get</param>
        /// <param name="fileName">Il nome del file da scrivere dopo l'aver eseguito operazione</param>
        /// <returns>Ritorna il testo contenuto nella pagina web</returns>
        /// 
        static public string downloadWebPage(int key,string url, int timeOut, int rwTimeOut, string fileName)
        {
            // key is used only to fetch the product isin for the failure text when both download
            // attempts fail.
            HttpWebRequest httpRqst = null;
            WebProxy myWebProxy = null;
            WebResponse httpRsps = null;
            Stream pgSrcStrm = null;
            StreamReader pgSrcRdr = null;
            string pgStr= "";

            try
            {
                httpRqst = (HttpWebRequest)HttpWebRequest.Create(url);

            
                httpRqst.ReadWriteTimeout = rwTimeOut;
                httpRqst.Timeout = timeOut;

                // The proxy is skipped when myProxy holds the literal text "null"; a real null
                // passes this test and is handed to WebProxy.
                if (General.myProxy!="null")
                {
                    // The second argument makes the proxy bypass local addresses.
                    myWebProxy = new WebProxy(General.myProxy, true);
                    httpRqst.Proxy = myWebProxy;
                }

                // Timeout covers getting the response; ReadWriteTimeout covers each read of the
                // body stream.
                httpRsps = httpRqst.GetResponse();


                pgSrcStrm = httpRsps.GetResponseStream();

                pgSrcRdr = new StreamReader(pgSrcStrm);

                pgStr = pgSrcRdr.ReadToEnd();


                pgSrcRdr.Close();
                pgSrcStrm.Close();
                httpRsps.Close();

                pgSrcRdr.Dispose();
                pgSrcStrm.Dispose();

            }
            catch (Exception exc)
            {
                #region Tento secondo metodo
                // Any failure of the first attempt, timeouts included, leads to a second download
                // with a browser User-Agent; this attempt ignores the proxy setting and the two
                // timeouts.
                try
                {
                    using (System.Net.WebClient client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.UserAgent] = "Mozilla/5.0 (Windows; U; Windows NT 6.1; en-US; rv:1.9.2.13) Gecko/20101203 Firefox/3.6.13";
                        pgStr = client.DownloadString(url);
                    }
                }
                catch (Exception esc)
                {
                    // The message is built but never written, so when both attempts fail the
                    // caller only gets an empty string.
                    string message = "\t"
                                     + Prodotti.riportaIsin(key)
                                     + " Impossibile aprire pagina web "
                                     + url
                                     + "  Errore "
                                     + esc.Message;
                }
                #endregion 
            }

            // An empty string means either both attempts failed or the page had no content.
            return (pgStr);
        }

        /// <summary>
        /// Funzione che carica pagina web ed estrae tutto il testo
        /// </summary>
        /// <param name="url">Indirizzo da inspezionare</param>
        /// <param name="timeOut">time out in millisecondi per le operazioni di scaricamento della pagina (energia all'avvio)</param>
        /// <param name="rwTimeOut">rwTimeout nella richiesta di risposta dopo la Get</param>
        /// <param name="fileName">Il nome del file da scrivere dopo l'aver eseguito operazione</param>
        /// <returns>Ritorna il testo contenuto nella pagina web</returns>
        /// 
        static public string downloadWebPage(string url, int timeOut, int rwTimeOut, string fileName)
        {
            HttpWebRequest httpRqst = null;
            WebProxy myWebProxy = null;
            WebResponse httpRsps = null;
            Stream pgSrcStrm = null;
            StreamReader pgSrcRdr = null;
            string pgStr = "";

            try
            {
                httpRqst = (HttpWebRequest)HttpWebRequest.Create(url);


                httpRqst.ReadWriteTimeout = rwTimeOut;
                httpRqst.Timeout = timeOut;

                if (General.myProxy != "null")
                {
                    myWebProxy = new WebProxy(General.myProxy, true);
                    httpRqst.Proxy = myWebProxy;
                }

                httpRsps = httpRqst.GetResponse();


                pgSrcStrm = httpRsps.GetResponseStream();

                pgSrcRdr = new StreamReader(pgSrcStrm);

                pgStr = pgSrcRdr.ReadToEnd();


                pgSrcRdr.Close();
                pgSrcStrm.Close();
                httpRsps.Close();

                pgSrcRdr.Dispose();
                pgSrcStrm.Dispose();

            }
            catch (Exception exc)
            {
                #region Tento secondo metodo
                // Any failure of the first attempt leads to a second download with a browser
                // User-Agent; this attempt ignores the proxy setting and the two timeouts.
                try
                {
                    using (System.Net.WebClient client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.UserAgent] = "Mozilla/5.0 (Windows; U; Windows NT 6.1; en-US; rv:1.9.2.13) Gecko/20101203 Firefox/3.6.13";
                        pgStr = client.DownloadString(url);
                    }
                }
                catch (Exception esc)
                {
                   string message = "\tImpossibile aprire pagina web "     
                                    + url          
                                    + "  Errore "
                                    + esc.Message;
                }
                #endregion 
            }

            // An empty string means either both attempts failed or the page had no content.
            return (pgStr);
        }
        /// <summary>
        /// Funzione che verifica se posso accedere alla rete
        /// </summary>
        /// <param name="myURL">All'indirizzo dato</param>
        /// <returns>vero se è possibile</returns>
        static public bool verificaInternet(string myURL)
        {
          bool f = false;
             // This only checks that some network interface is up; myURL is never contacted, so a
             // true result does not promise the site can be reached.
             if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
           {
                f = true;
           }

             return (f);
        }
    }
}
