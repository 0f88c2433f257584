/*
 * Checks Prodotti's lookups against three products added on top of the fresh database each test
 * starts from. It covers whether an ISIN exists, the ISIN and currency for a key, and the key
 * returned for each link kind.
 */
using Xunit;

namespace StockQuote.Tests
{
    public class ProdottiTests : Ambiente
    {
        public ProdottiTests()
        {
            sql("INSERT INTO Prodotti (key, isin, valuta, TKLinkBorsa, TKLinkMFinanza, TKLinkMStar) VALUES " +
                "(8, 'IT0000000008', 'EUR', '/borsa/azioni/8.html', '', 'ms8'), " +
                "(9, 'IT0000000009', 'USD', '/borsa/etf/9.html', 'mf9', ''), " +
                "(10, 'IT0000000010', 'EUR', '', '', '')");
        }

        [Fact]
        public void lookUpByIsinAndKey()
        {
            Assert.True(Prodotti.verificaIsin("IT0000000009"));
            Assert.False(Prodotti.verificaIsin("XX0000000000"));

            Assert.Equal("IT0000000009", Prodotti.riportaIsin(9));
            Assert.Equal("USD", Prodotti.riportaValuta(9));
            // A key with no row gives an empty string for both the ISIN and the currency.
            Assert.Equal("", Prodotti.riportaIsin(99));
            Assert.Equal("", Prodotti.riportaValuta(99));
        }

        [Fact]
        public void riportaPrimaKeyLinkGivesTheLargestKeyWithThatLink()
        {
            // Rows 8 and 9 both have a TKLinkBorsa, only 9 has a TKLinkMFinanza and only 8 has a
            // TKLinkMStar; row 10 has none, and 7 is expected to give 0.
            Assert.Equal(9, Prodotti.riportaPrimaKeyLink(General.kLinkB));
            Assert.Equal(9, Prodotti.riportaPrimaKeyLink(General.kLinkF));
            Assert.Equal(8, Prodotti.riportaPrimaKeyLink(General.kLinkS));
            Assert.Equal(0, Prodotti.riportaPrimaKeyLink(7));
        }
    }
}
