/*
 * Updates quote values for one product chosen by a numeric command-line option. Main prints a
 * header and takes the folder name from the working path. It then checks Internet access, deletes
 * the old log and routes the option. For the single-product option, aggiornaSingolo reads the
 * product key from the registry. riportaLinkProdxKey then loads that product's link columns into
 * the shared static fields, and a download runs only when the Borsa link is non-empty. Errors are
 * written to the log at General.pathLOG.
 */
using System;
using System.Windows.Forms;
using System.Data.OleDb;

namespace StockQuote
{
    class Program
    {
        /// <summary>
        /// These start empty, and riportaLinkProdxKey overwrites one only when its column holds
        /// non-blank text, so an empty value means the product has no such link.
        /// </summary>
        private static string myTKLinkBorsa = "";
        private static string myTKLinkMFinanza = "";
        private static string myTKLinkMStar = "";
        private static string myTKLinkBluerating = "";
        private static string myIdMFinanza = "";
        private static string myIdBlueRating = "";
        private static string myLinkTKLinkBOOK = "";
        private static string myLinkTKLinkAltri = "";

        static void Main(string[] args)
        {
            string wMessage = null; 

            Console.WriteLine(General.testata); 

            Console.WriteLine("Inizio aggiornamento VALORI");

            // Splitting "C:\Apps\Tool\" on the separator gives "C:", "Apps", "Tool" and "".
            string[] wsplitDir = General.pathSystem.Split(System.IO.Path.DirectorySeparatorChar);
            
            // The folder name is the second segment of the working folder's path, e.g. "C:\Apps\Tool\"
            // gives "Apps", so the path must have at least two segments.
            General.myFolder = wsplitDir[1];

            wsplitDir = null;

            // Verifico la connessione Internet.
            if (!PaginaWEB.verificaInternet("www.google.it"))
            {
                wMessage = "\tNon è possibile connettersi ad Intenet.";
                Log.scriviLOG(General.pathLOG, wMessage);
                return;                
            }

            // Se esiste il file di log lo cancello.
            try
            {
                // File.Delete raises no error when the file is absent, so this catch is reached
                // only in cases such as a locked file or a missing directory.
                System.IO.File.Delete(General.pathLOG);
            }
            catch(Exception err)
            {
                wMessage = "\tNon è possibile aprire il database -- " + err.Message;
                Log.scriviLOG(General.pathLOG, wMessage);
                return;
            }

            // 
            // Inizio procedura Aggiornamento valori
            //

            Int16 memDBReg = 0;

            try
            {
                // A missing argument, non-numeric text or a value outside the Int16 range throws
                // here and is logged by the catch below.
                memDBReg = Convert.ToInt16(args[0]);

                // Only General.kProdottoSingolo is handled; any other value returns without
                // logging anything.
                switch (memDBReg)
                {
                    case General.kProdottoSingolo:
                        { 
                            // Aggiorna i valori di un prodotto selezionato.
                            aggiornaSingolo(memDBReg);
                            break; 
                        } 
                    default: 
                        { 
                            // Se non riconosco l'opzione esco.
                            return; 
                        } 
                } 
            }
            catch (Exception Err)
            {
                wMessage = "\tErrore nell'opzione trasmessa -- " + Err.Message;
                Log.scriviLOG(General.pathLOG, wMessage);
            }

        }


        /// <summary>
        /// The order matters: the registry key selects the product, riportaLinkProdxKey must fill
        /// myTKLinkBorsa before the check below, and the ISIN is used only in the warning text.
        /// </summary>
        private static void aggiornaSingolo(Int16 memDBReg)
        {
            // Recupera la key del prodotto selezionato
            string wSubKeySTOCK = General.MYAPP_REGISTRY + General.myFolder;
            myRegistryApp.RegGest mySTOCKREGISTRY = new myRegistryApp.RegGest();
            // A missing registry value comes back empty, which Convert.ToInt32 rejects; Main logs it.
            Int32 myKEY = Convert.ToInt32(mySTOCKREGISTRY.getValue(wSubKeySTOCK, "key"));            

            riportaLinkProdxKey(myKEY);
            
            // Recupero l'Isin del prodotto.
            string myISIN = Prodotti.riportaIsin(myKEY);

            mySTOCKREGISTRY = null;

            // Download dato Borsa.
            if (myTKLinkBorsa.Length > 0 && !downloadValue.aggiornaValoriBorsa(myKEY, myTKLinkBorsa, 0, memDBReg))
            {
                MessageBox.Show("Impossibile aggiornare i valori del prodotto " + '"' + myISIN + '"', "StockQuote",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }



        /// <summary>
        /// The connection is opened outside the try, so an open failure propagates to Main's catch
        /// instead of being logged here.
        /// </summary>
        private static void riportaLinkProdxKey(int key)
        {
            string wMessage = null;

            OleDbConnection dbaConn = null;
            OleDbCommand dbaCmd = null;

            dbaConn = new OleDbConnection(General.strConn);
            dbaConn.Open();

            // The int key is concatenated as a number, so key 42 gives "SELECT * FROM Prodotti
            // WHERE key = 42".
            string wStrSQL = "SELECT * FROM Prodotti WHERE key = " + key;

            try
            {
                dbaCmd = dbaConn.CreateCommand();
                dbaCmd.CommandText = wStrSQL;

                OleDbDataReader wRetDbReader = dbaCmd.ExecuteReader();

                // Only the first matching row is read; if no row matches, every link field keeps
                // its previous value.
                if (wRetDbReader.Read())
                {
                    // link Borsa
                    if (wRetDbReader["TKLinkBorsa"].ToString().Trim().Length > 0)
                    {
                        myTKLinkBorsa = wRetDbReader["TKLinkBorsa"].ToString().Trim();
                    }

                    // link Mf
                    if (wRetDbReader["TKLinkMFinanza"].ToString().Trim().Length > 0)
                    {
                        myTKLinkMFinanza = wRetDbReader["TKLinkMFinanza"].ToString().Trim();
                    }

                    // link MorningS
                    if (wRetDbReader["TKLinkMStar"].ToString().Trim().Length > 0)
                    {
                        myTKLinkMStar = wRetDbReader["TKLinkMStar"].ToString().Trim();
                    }

                    // link BlueRating
                    if (wRetDbReader["TKLinkBlueRating"].ToString().Trim().Length > 0)
                    {
                        myTKLinkBluerating = wRetDbReader["TKLinkBlueRating"].ToString().Trim();
                    }

                    // link Altri
                    if (wRetDbReader["TKLinkAltri"].ToString().Trim().Length > 0)
                    {
                        myLinkTKLinkAltri = wRetDbReader["TKLinkAltri"].ToString().Trim();
                    }
                }

                dbaCmd.Dispose();
            }
            catch (Exception Err)
            {
                wMessage = "Errore: -- " + Err.Message;
                Log.scriviLOG(General.pathLOG, wMessage);
            }

            // Close and Dispose run after the catch, so the connection is released even when a
            // query error has been logged.
            dbaConn.Close();
            dbaConn.Dispose();
        }
       
    }
}
