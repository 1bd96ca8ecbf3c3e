/*
 * Declares a list generator: two methods return rows as List<IListRow>, two return strings, and
 * one takes and returns a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WSModule.ListGenerators.ListRowDeclaration;

namespace WSModule
{
    public interface IGeneratorListy
    {
        String WymusAktualizacje();
        String GetFiltr();
        List<IListRow> GenerujListePrzyPierwszymWejsciu();
        List<IListRow> GenerujListeZFiltrami();
        DataTable DodajDodatkoweKolumny(DataTable query);
    }
}
