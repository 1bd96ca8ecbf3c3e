/*
 * Attaches to an exception a client text and a service text looked up by error code in
 * Komunikaty.xml under BaseConfiguration.BinPath. Every code-based constructor fills Klient,
 * Serwis and Kod through pobierzKomunikaty, and SprawdzPlikZKomunikatami reports ids that occur
 * more than once in that file.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Pwp.Utils.Configuration;

namespace BO
{
	public class BOException : Exception
	{
		private string _klient;
		private string _serwis;
		private string _kod;

		public string Klient => this._klient;

	    public string Serwis => this._serwis;

	    public string Kod => this._kod;

		/// <summary>
		/// Needs exactly one tresc element whose id equals the code, or it throws a plain Exception
		/// with the match count, so a missing id fails and so does a repeated one. When there is no
		/// serwis child, the klient text is used for both texts.
		/// </summary>
		private void pobierzKomunikaty(string kodBledu)
		{
			var komunikaty = XDocument.Load(System.IO.Path.Combine(BaseConfiguration.BinPath, "Komunikaty.xml")).Descendants("tresc")
				.Where(tresc => tresc.Attribute("id").Value.Equals(kodBledu)).Select(tresc => new
				{
					klient = tresc.Element("klient").Value,
					serwis = tresc.Element("serwis") == null ? tresc.Element("klient").Value : tresc.Element("serwis").Value
				});

			if (komunikaty.Count() != 1)
			{
				throw new Exception("Błąd szukania komunikatu błędu. Kod błędu: " + kodBledu + ", ilość znalezionych: " + komunikaty.Count());
			}

			_klient = komunikaty.First().klient;
			_serwis = komunikaty.First().serwis;
			_kod = kodBledu;
		}

		public BOException(string kodBledu, Exception innerException)
			: base(innerException.Message, innerException)
		{
			pobierzKomunikaty(kodBledu);
		}

		public BOException(string kodBledu)
		{
			pobierzKomunikaty(kodBledu);
		}

		public BOException(string kodBledu, string dodatkowaInformacja, Exception innerException)
			: base(innerException.Message, innerException)
		{
			pobierzKomunikaty(kodBledu);
			// Only the service text gets the extra line; Klient stays as read from the file.
			_serwis += "\n" + dodatkowaInformacja;
		}

		public BOException(string kodBledu, string dodatkowaInformacja)
		{
			pobierzKomunikaty(kodBledu);
			_serwis += "\n" + dodatkowaInformacja;
		}

		/// <summary>
		/// Skips the file: the code is fixed to DMS and the given text is used for both texts. The
		/// bool is not read.
		/// </summary>
		public BOException(string dlaKlientaDms, bool dms)
		{
			_kod = "DMS";
			_klient = dlaKlientaDms;
			_serwis = dlaKlientaDms;
		}

		/// <summary>
		/// Returns the repeated ids one per line, once per occurrence, so an id used twice appears
		/// twice. Returns an empty string when every id is unique.
		/// </summary>
		public static string SprawdzPlikZKomunikatami()
		{
			var xDoc = XDocument.Load(System.IO.Path.Combine(BaseConfiguration.BinPath, "Komunikaty.xml"));
		    var zdublowaneId = from w in xDoc.Descendants("tresc")
                where xDoc.Descendants("tresc").Where(ww => ww.Attribute("id").Value.Equals(w.Attribute("id").Value)).Count() > 1
                select w.Attribute("id");
			StringBuilder sb = new StringBuilder();
			foreach (var xAttribute in zdublowaneId)
			{
				sb.AppendLine(xAttribute.Value);
			}
			return sb.ToString();
		}
	}
}
