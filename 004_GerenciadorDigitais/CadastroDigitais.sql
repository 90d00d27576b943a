-- Schema of BancoDigitais.mdb: one row per enrolled finger. Column order is the one the code reads
-- with "select *": 0 Código (key, the fast-search ID), 1 Digital (text FIR), 2 NumCartao.
CREATE TABLE CadastroDigitais (
  Código INTEGER PRIMARY KEY AUTOINCREMENT,
  Digital TEXT NOT NULL,
  NumCartao INTEGER NOT NULL
);
