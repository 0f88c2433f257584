/*
 * Runs the built StockQuote.exe under mono as a separate process with an option argument, then
 * checks what it leaves in the registry and the log. Each test adds product 5 with an ETF page
 * quoting yesterday, and registers key 5 under the folder the program picks from its working
 * directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace StockQuote.Tests
{
    /// <summary>
    /// StockQuote.exe run as its caller runs it, in a working folder that holds Prodotti.mdb; the
    /// registry folder is the second segment of that folder's path.
    /// </summary>
    public class ProgramTests : Ambiente
    {
        /// <summary>
        /// With a temporary path such as /tmp/StockQuoteTest-ab12, splitting gives "", "tmp" and
        /// the folder name, so the registry folder here is "tmp".
        /// </summary>
        static readonly string cartellaReg = cartella.Split(Path.DirectorySeparatorChar)[1];

        static string avvia(params string[] args)
        {
            ProcessStartInfo avvio = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StockQuote.exe") + "\" " + string.Join(" ", args))
            {
                WorkingDirectory = cartella,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            avvio.EnvironmentVariables["MONO_IOMAP"] = "all";
            avvio.EnvironmentVariables["LANG"] = "it_IT.UTF-8";
            // The child must read and write the same registry files as this process, which
            // Ambiente pointed at the temporary folder.
            avvio.EnvironmentVariables["MONO_REGISTRY_PATH"] = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            // WebRequest.DefaultWebProxy set in this process does not reach the child, so the
            // quote site is handed to it through http_proxy.
            avvio.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + sito.Port;
            using (Process processo = Process.Start(avvio))
            {
                // Output is read to the end before waiting, so a full pipe cannot block the child.
                string uscita = processo.StandardOutput.ReadToEnd();
                processo.WaitForExit();
                return uscita;
            }
        }

        public ProgramTests()
        {
            sql("INSERT INTO Prodotti (key, isin, valuta, TKLinkBorsa) VALUES (5, 'IT0000000005', 'EUR', '/borsa/etf/scheda/IT0000000005.html')");
            pagina(BORSA + "/borsa/etf/scheda/IT0000000005.html", paginaETF(giorno(1, "dd/MM/yyyy")));
            // This folder differs from CARTELLA_REG, which the base constructor clears, so it is
            // cleared here as well.
            azzeraRegistro(cartellaReg);
            new myRegistryApp.RegGest().setValue(General.MYAPP_REGISTRY + cartellaReg, "key", "5");
        }

        [Fact]
        public void option2StoresTheQuoteOfTheRegisteredProduct()
        {
            string uscita = avvia("2");

            Assert.Contains("Inizio aggiornamento VALORI", uscita);
            Assert.Equal(giorno(1, "dd/MM/yyyy"), registro(cartellaReg, "data"));
            Assert.Equal("12.345", registro(cartellaReg, "valore"));
            Assert.Equal("EUR", registro(cartellaReg, "valuta"));
            Assert.False(File.Exists(General.pathLOG));
        }

        [Fact]
        public void anotherOptionChangesNothingAndAMissingOneIsLogged()
        {
            avvia("3");

            Assert.Equal("", registro(cartellaReg, "valore"));
            Assert.False(File.Exists(General.pathLOG));

            avvia();

            Assert.Equal("", registro(cartellaReg, "valore"));
            Assert.Contains("Errore nell'opzione trasmessa -- ", log());
        }
    }
}
