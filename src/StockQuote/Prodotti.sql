-- Schema of Prodotti.mdb. Off Windows the database is a SQLite file:
--   sqlite3 Prodotti.mdb < Prodotti.sql
CREATE TABLE Prodotti (
    key INT PRIMARY KEY,
    isin TEXT,
    valuta TEXT,
    TKLinkBorsa TEXT,
    TKLinkMFinanza TEXT,
    TKLinkMStar TEXT,
    TKLinkBlueRating TEXT,
    TKLinkAltri TEXT
);

CREATE TABLE ProdottiTMP (
    key INT PRIMARY KEY,
    valore DOUBLE,
    ValoreText TEXT,
    Data DATETIME,
    Ora DATETIME,
    DA TEXT
);
