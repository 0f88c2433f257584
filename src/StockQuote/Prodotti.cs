/*
 * Looks up rows of the Prodotti table in the database named by General.strConn. Each method opens
 * its own OleDb connection, runs one SELECT and closes the connection before returning, so calls
 * share no state. Lookups go by isin, by integer key, or by scanning every row from the highest
 * key down for a filled link column of one kind. Query errors are written to General.pathLOG and
 * the method returns its default of false, "" or 0. riportaIsin is also called by PaginaWEB when
 * building its error message.
 */
namespace StockQuote
{
    using System;
    using System.Data.OleDb;

    /// <summary>
    /// Componenti di uso generale
    /// </summary>
    static class Prodotti
    {
        /// <summary>
        /// dato l'isin esegue una query per verificare se lo stesso è presente nel DB
        /// </summary>
        /// <param name="isin"></param>
        /// <returns>Ritorna vero se il valore è presente </returns>
        static public bool verificaIsin(string isin)
        {
            bool risultato = false;
            string messaggio;
            OleDbConnection objCnn = null;
            OleDbCommand objCmdSelect = null;
            // Open is called before the try, so a wrong path or password throws to the caller
            // instead of being logged.
            objCnn = new OleDbConnection(General.strConn);
            objCnn.Open();

            string sql = "SELECT * FROM Prodotti WHERE isin = ?";
            try
            {
                objCmdSelect = objCnn.CreateCommand();
                objCmdSelect.CommandText = sql;
                // A null isin becomes "" so the positional ? always has a value; OleDb binds
                // parameters by position, and the name is not used for matching.
                objCmdSelect.Parameters.AddWithValue("@isin", isin ?? "");
                OleDbDataReader objDr = objCmdSelect.ExecuteReader();

                // Only existence matters: reading one row is enough, and no column is inspected.
                if (objDr.Read()) { risultato = true; }
                objCmdSelect.Dispose();

            }
            catch (Exception exc)
            {
                messaggio = "Errore: -- " + exc.Message;
                Log.scriviLOG(General.pathLOG, messaggio);
            }

            // These lines run after the try/catch, so the connection is closed whether or not the
            // query failed.
            objCnn.Close();
            objCnn.Dispose();

            return (risultato);
        }
        /// <summary>
        /// Dato il campo key ritorna l'isin del prodotto dalla tabella Prodotti
        /// </summary>
        /// <param name="key">identifica il campo key</param>
        /// <returns>ritorna isin del prodotto nella stringa</returns>
        static public string riportaIsin(int key)
        {
            string risultato = "";
            string messaggio;
            OleDbConnection objCnn = null;
            OleDbCommand objCmdSelect = null;

            objCnn = new OleDbConnection(General.strConn);
            objCnn.Open();

            // The int key is written straight into the text; for example, key 42 gives WHERE key =
            // 42.
            string sql = "SELECT * FROM Prodotti WHERE key = " + key;
            try
            {
                objCmdSelect = objCnn.CreateCommand();
                objCmdSelect.CommandText = sql;
                OleDbDataReader objDr = objCmdSelect.ExecuteReader();

                // If no row has this key, the result stays ""; a null isin field also yields "",
                // because DBNull.ToString returns an empty string.
                if (objDr.Read())
                {
                    risultato=objDr["isin"].ToString() ;

                }
                objCmdSelect.Dispose();

            }
            catch (Exception exc)
            {
                messaggio = "Errore: -- " + exc.Message;
                Log.scriviLOG(General.pathLOG, messaggio);
            }

            objCnn.Close();
            objCnn.Dispose();

            return (risultato);

        }
        /// <summary>
        /// Data la tipologia del link ritorna il precedente campo key che contiene quella tipologia di prodotto
        /// </summary>
        /// <param name="x">L'indice del link 0 -> Borsa, 1 -> MFinanza, 2 -> MStar</param>
        /// <returns></returns>
        static public int riportaPrimaKeyLink(short x)
        {
            int key = 0;
            string messaggio;
            OleDbConnection objCnn = null;
            OleDbCommand objCmdSelect = null;

            objCnn = new OleDbConnection(General.strConn);
            objCnn.Open();

            // Descending order makes the first match found by the loop the highest key that has
            // the chosen link filled.
            string sql = "SELECT * FROM Prodotti ORDER BY key DESC;";
            try
            {
                objCmdSelect = objCnn.CreateCommand();
                objCmdSelect.CommandText = sql;
                OleDbDataReader objDr = objCmdSelect.ExecuteReader();

                string d = null;
                while (objDr.Read())
                {
                    // Any x other than kLinkB, kLinkF and kLinkS leaves d unset; on the first row
                    // d is then null, Trim throws, the catch logs the error, and the method
                    // returns 0.
                    switch (x)
                    {
                        case General.kLinkB:
                            d = objDr["TKLinkBorsa"].ToString();
                            break;
                        case General.kLinkF:
                            d = objDr["TKLinkMFinanza"].ToString();
                            break;
                        case General.kLinkS:
                            d = objDr["TKLinkMStar"].ToString();
                            break;
                    }
                    // A blank or whitespace-only link counts as absent. For example, with keys 10,
                    // 9 and 8 where only row 9 has TKLinkMStar set, x = 2 returns 9.
                    if (d.Trim().Length > 0)
                    {
                        // Unboxing needs the stored value to be exactly Int32; any other column
                        // type throws InvalidCastException, which goes to the catch.
                        key = (int)objDr["key"];
                        break;
                    }

                }
                objCmdSelect.Dispose();

            }
            catch (Exception exc)
            {
                messaggio = "Errore: -- " + exc.Message;
                Log.scriviLOG(General.pathLOG, messaggio);
            }

            objCnn.Close();
            objCnn.Dispose();

            // The result is 0 when no row has the link, when the table is empty, or when the query
            // failed.
            return (key);
        }
        /// <summary>
        /// Dato il campo key ritorna la valuta del prodotto dalla tabella Prodotti
        /// </summary>
        /// <param name="key">identifica il campo key</param>
        /// <returns>ritorna la valuta del prodotto nella stringa</returns>
        static public string riportaValuta(int key)
        {
            string risultato = "";
            string messaggio;
            OleDbConnection objCnn = null;
            OleDbCommand objCmdSelect = null;

            objCnn = new OleDbConnection(General.strConn);
            objCnn.Open();

            string sql = "SELECT * FROM Prodotti WHERE key = " + key;
            try
            {
                objCmdSelect = objCnn.CreateCommand();
                objCmdSelect.CommandText = sql;
                OleDbDataReader objDr = objCmdSelect.ExecuteReader();

                if (objDr.Read())
                {
                    // As in riportaIsin, a missing row or a null valuta returns "".
                    risultato = objDr["valuta"].ToString();

                }
                objCmdSelect.Dispose();

            }
            catch (Exception exc)
            {
                messaggio = "Errore: -- " + exc.Message;
                Log.scriviLOG(General.pathLOG, messaggio);
            }

            objCnn.Close();
            objCnn.Dispose();

            return (risultato);
        }
    }
}
