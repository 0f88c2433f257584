using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

namespace StockQuote.Tests
{
    public class downloadValueTests : Ambiente
    {
        /// <summary>
        /// Key and ISIN of the row the constructor adds; the log line checked in
        /// aMissingPageIsLoggedWithTheIsin pairs them.
        /// </summary>
        const int KEY = 5;
        const string ISIN = "IT0000000005";

        public downloadValueTests()
        {
            // The row has no link columns, so each test hands the path to the updater itself.
            sql("INSERT INTO Prodotti (key, isin, valuta) VALUES (5, 'IT0000000005', 'EUR')");
        }

        /// <summary>
        /// Builds one "name" cell per text, each on its own line; the share and bond pages above
        /// place the currency by the position of these cells.
        /// </summary>
        static string celleName(params string[] testi)
        {
            return string.Concat(testi.Select(t => "<td class=\"name\">" + t + "</td>\n"));
        }

        // The quote's age in days: 2, or 3 where day and month are equal, so a month-first culture misreads it.
        static readonly int fa = DateTime.Today.AddDays(-2).Day == DateTime.Today.AddDays(-2).Month ? 3 : 2;

        // Pages as each parser reads them.
        public static readonly object[][] pagine =
        {
            new object[] { "/borsa/etf/scheda/IT0000000005.html",
                paginaETF(giorno(fa, "dd/MM/yyyy")),
                "12.345", "EUR" },
            // A share page with the spaced "name" cells: the currency is the second of them.
            new object[] { "/borsa/azioni/scheda/IT0000000005.html",
                "<td width=20% class=\"even_ht\">8,52</td>\n<td width=20% class=\"even_ht\">" + giorno(fa, "dd/MM/yy") + "</td>\n" +
                celleName("Ultimo", "x", "8,50") + "<td class=\"name\" >Valuta</td><td class=\"name\" >USD</td>",
                "8.52", "USD" },
            // A bond page without them: the currency is the 15th "name" cell.
            new object[] { "/borsa/obbligazioni/mot/IT0000000005.html",
                "<td width=20% class=\"even_ht\">101,25</td>\n<td width=20% class=\"even_ht\">" + giorno(fa, "dd/MM/yy") + "</td>\n" +
                celleName("Ultimo", "x", "101,20", "4", "5", "6", "7", "8", "9", "10", "11", "12", "13", "Valuta", "GBP"),
                "101.25", "GBP" },
            // A closed fund's page has no currency: it is always EUR.
            new object[] { "/borsa/fondi-chiusi/scheda/IT0000000005.html",
                "<td width=20% class=\"even_ht\">5,432</td><td width=20% class=\"even_ht\">" + giorno(fa, "dd/MM/yyyy") + " - 17:35</td>",
                "5.432", "EUR" },
            new object[] { "/borsa/fondi/scheda/IT0000000005.html",
                "<td>6,789</td><td class=\"name\">CHF</td><td>x</td><td>" + giorno(fa, "dd/MM/yyyy") + "</td>",
                "6.789", "CHF" },
        };

        // Each page under the Italian culture and under one with a decimal dot and the month first.
        public static IEnumerable<object[]> pagineInCultura()
        {
            // Five pages times two cultures give ten cases, with the culture appended as the fifth
            // argument.
            return new[] { "it-IT", "en-US" }.SelectMany(cultura => pagine.Select(p => p.Concat(new object[] { cultura }).ToArray()));
        }

        [Theory]
        [MemberData(nameof(pagineInCultura))]
        public void eachPageKindStoresItsQuote(string path, string html, string valore, string valuta, string cultura)
        {
            // Set after the base constructor, which put it-IT in place.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(cultura);
            pagina(BORSA + path, html);

            Assert.True(downloadValue.aggiornaValoriBorsa(KEY, path, 0, 2));

            // Whatever the page's date format and the culture, the date is stored as dd/MM/yyyy
            // and the value with a dot; for example "8,52" becomes "8.52".
            Assert.Equal(giorno(fa, "dd/MM/yyyy"), registro(CARTELLA_REG, "data"));
            Assert.Equal(valore, registro(CARTELLA_REG, "valore"));
            Assert.Equal(valuta, registro(CARTELLA_REG, "valuta"));
        }

        // hu-HU writes today as "2026. 12. 14.", longer than ten characters.
        [Theory]
        [InlineData("it-IT")]
        [InlineData("hu-HU")]
        public void aSharePriceOfTodayIsStoredAsYesterday(string cultura)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(cultura);
            string path = "/borsa/azioni/scheda/oggi.html";
            pagina(BORSA + path, "<td width=20% class=\"even_ht\">8,52</td>\n<td width=20% class=\"even_ht\">" + giorno(0, "dd/MM/yy") + "</td>\n" +
                                 celleName("Ultimo", "x", "8,50") + "<td class=\"name\" >Valuta</td><td class=\"name\" >EUR</td>");

            Assert.True(downloadValue.aggiornaValoriBorsa(KEY, path, 0, 2));

            // The page shows today as dd/MM/yy, and the registry must hold yesterday in
            // dd/MM/yyyy.
            Assert.Equal(giorno(1, "dd/MM/yyyy"), registro(CARTELLA_REG, "data"));
        }

        [Fact]
        public void aMissingPageIsLoggedWithTheIsin()
        {
            Assert.False(downloadValue.aggiornaValoriBorsa(KEY, "/borsa/etf/scheda/manca.html", 0, 2));

            Assert.Contains(ISIN + " Importazione ETF non riuscita-> key = 5", log());
            Assert.Equal("", registro(CARTELLA_REG, "valore"));
        }

        [Fact]
        public void aQuoteOlderThanSevenDaysIsNotStored()
        {
            string path = "/borsa/etf/scheda/vecchio.html";
            pagina(BORSA + path, paginaETF(giorno(8, "dd/MM/yyyy")));

            // Eight days back is past the seven-day limit, so nothing is written, not even the
            // date.
            Assert.False(downloadValue.aggiornaValoriBorsa(KEY, path, 0, 2));

            Assert.Equal("", registro(CARTELLA_REG, "data"));
        }

        [Theory]
        [InlineData("it-IT")]
        [InlineData("en-US")]
        public void euroTLXQuoteFillsTheProductTMPRow(string cultura)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(cultura);
            // The updater is expected to fill this existing row for key 5.
            sql("INSERT INTO ProdottiTMP (key) VALUES (5)");
            string url = "http://www.eurotlx.com/strumenti/dettaglio/IT0000000005";
            // The EuroTLX page writes the price with a dot, which must be read the same way under
            // both cultures.
            pagina(url, "<table><thead><tr><th colspan='2'>Dati ultimo contratto</th></tr></thead>\n<tbody>" +
                        "<tr><td class='col2-1'>Prezzo</td><td class='col2-2'>99.87</td></tr>\n" +
                        "<tr><td class='col2-1'>Quantità</td><td class='col2-2'>5000</td></tr>\n" +
                        "<tr><td class='col2-1'>Data - Ora</td><td class='col2-2'>" + giorno(1, "dd/MM/yyyy") + " - 17:35:12</td></tr></tbody></table>");

            Assert.True(downloadValue.aggiornaValoriEuroTLXBOOK(KEY, url, 0));

            using (SqliteConnection cn = new SqliteConnection("Data Source=" + pathDB))
            {
                cn.Open();
                SqliteDataReader riga = new SqliteCommand("SELECT * FROM ProdottiTMP WHERE key = 5", cn).ExecuteReader();
                Assert.True(riga.Read());
                Assert.Equal(99.87, Convert.ToDouble(riga["valore"]));
                Assert.Equal("99.87", riga["ValoreText"]);
                Assert.Equal(DateTime.Today.AddDays(-1), riga["Data"]);
                // The time comes back on 30 December 1899, the zero date of OLE Automation dates,
                // while the day itself is kept apart in Data.
                Assert.Equal(new DateTime(1899, 12, 30, 17, 35, 12), riga["Ora"]);
                Assert.Equal("TLX", riga["DA"]);
            }
        }
    }
}
