/*
 * Serves the finance document list. GetLista builds a GeneratorListyFinansow from the filter
 * arguments, maps the requested sort column to a SQL column expression, and passes paging and
 * refresh decisions to GetListaBase from the base class. GetSprzedawcy returns ID and NAZWA rows
 * for a seller lookup. GetUstawienieSzukaja turns the saved "fin" search settings into client
 * filter XML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BO;
using DAL;
using WSModule.Extenders;
using WSModule.ListGenerators;

namespace WSModule
{
	public class WSFinanse : WSBase
	{
		public WSFinanse(string connectionString, BOUser user, string prawo) : base(connectionString, user, prawo) { }

		public DataSet GetLista(int id, int nrStrony, int iloscNaStronie, string poleSortowania, bool rosnaco,
			bool pierwszeWejscie, string dataOd, string dataDo, string dataPlatnosciOd, string dataPlatnosciDo, int rozliczone,
			string kwotaOd, string kwotaDo, int sprzedawca, PoprzedniaGetLista poprzedniaGetLista)
		{
			var listGenerator = new GeneratorListyFinansow(base.user, dataOd, dataDo, dataPlatnosciOd, dataPlatnosciDo, rozliczone, kwotaOd, kwotaDo, sprzedawca);

			string sort = null;
			switch (poleSortowania)
			{
				case "NAZWA_FIRMY":
					sort = "f.nazwa";
					break;
				case "NAZWA_SPRAWY":
					sort = "s.nazwa";
					break;
			}

			// Renames three client column names to their c. table names before the whitelist
			// check; for example, WARTOSC_NETTO becomes KWOTA_NETTO and sorts by c.KWOTA_NETTO.
			if (poleSortowania ==  "WARTOSC_BRUTTO") {
				poleSortowania = "KWOTA";
			}

			if (poleSortowania ==  "WARTOSC_NETTO") {
				poleSortowania = "KWOTA_NETTO";
			}

			if (poleSortowania ==  "FORMA_PLATNOSCI") {
				poleSortowania = "FORMA";
			}

			// Only names in this list reach the SQL sort expression, and KLIENT sorts by company
			// name. Anything else, including null, falls back to c.NR_DOKUMENTU.
			if ( new string[]{ "ID", "NR_DOKUMENTU", "KLIENT", "DATA", "DATA_PLATNOSCI", "DATA_PROGOWA", "DATA_SPRZEDAZY", "WYZNACZNIK", "KWOTA_NETTO", 
				"KWOTA", "KWOTA_UREGULOWANA", "KWOTA_DO_UREGULOWANIA", "FORMA", "ZATWIERDZONO", "KONTO", "OSTATECZNE", "KWOTA_PODATEK", "UWAGI"}.Contains(poleSortowania) )
			{
				if (poleSortowania.Equals("KLIENT")) {
					sort = "f.NAZWA";					
				}
				else {
					sort = "c." + poleSortowania;					
				}
				
			}
			else
			{
				sort = "c.NR_DOKUMENTU";
			}

			// Computed before pierwszeWejscie may be forced to true, so the tree decision uses the
			// caller's original flag.
			bool odswiezycDrzewo = CzyOdswiezycDrzewo(pierwszeWejscie, poprzedniaGetLista, TableId.FINANSE_TABLE_ID);

			if (!pierwszeWejscie && wymusPierwszeWejscieJesliDaneSieZmienily(poprzedniaGetLista, TableId.FINANSE_TABLE_ID))
				pierwszeWejscie = true;
			// Limits results to the ids of the user's client companies.
			return GetListaBase(id, nrStrony, iloscNaStronie, sort, rosnaco, user.FirmyKlienta.Select(w => w.Id).ToList(), 
				new List<Int32>(), listGenerator, poprzedniaGetLista, pierwszeWejscie, odswiezycDrzewo);
		}

		public DataTable GetSprzedawcy()
		{
			using (ConnectionProvider cp = CreateConnectionProvider())
			{
				cp.CommandText = "select ID, NAZWA from kancelarie";
				return cp.ExecuteReader().ToDataTable();
			}
		}

		public string GetUstawienieSzukaja()
		{
			string st = getUstawieniaSzukaja("fin");
			if (!String.IsNullOrEmpty(st))
			{
				XmlFilterReader fil = new XmlFilterReader(st);
				
				// Each call maps a client field to a stored setting name and its value type.
				fil.SetField("FinDataOd", "DATA_OD", "DateTime");
				fil.SetField("FinDataDo", "DATA_DO", "DateTime");
				fil.SetField("FinDataPlOd", "DATA_PLATNOSC_OD", "DateTime");
				fil.SetField("FinDataPlDo", "DATA_PLATNOSC_DO", "DateTime");
				fil.SetField("FinStan", "ROZLICZONE", "Integer");
				fil.SetField("FinKwotaOd", "KWOTA_OD", "Double");
				fil.SetField("FinKwotaDo", "KWOTA_DO", "Double");
				fil.SetField("Sprzed", "SPRZEDAWCA", "String");

				return fil.GetClientXml();
			}
			// Null when nothing is saved under "fin".
			return null;
		}
	}
}
