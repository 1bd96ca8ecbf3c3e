using System.Text;
using BO;

namespace DAL
{
    public static class Utils
    {
        /// <summary>Warunek "firma należy do klienta" (f.id = jedna z firm klienta) dopisywany w join FIRMY f on … and ( … ).</summary>
        public static void AppendClientsCompanyFilter(ConnectionProvider cp, BOUser user, StringBuilder sb)
        {
            // With no client companies the condition becomes "1 = 0". The join then matches
            // nothing, and the surrounding "and ( )" stays valid SQL.
            if (user.FirmyKlienta.Count == 0)
                sb.Append("1 = 0");
            for (int i = 0; i < user.FirmyKlienta.Count; i++)
            {
                // Adds one parameter per company. Two companies give "f.id = @idFirmyKlienta0 or
                // f.id = @idFirmyKlienta1". The names must not clash with parameters already added
                // to cp.
                cp.AddParameter("@idFirmyKlienta" + i, user.FirmyKlienta[i].Id);
                sb.Append(i > 0 ? " or " : "").Append("f.id = @idFirmyKlienta").Append(i);
            }
        }
    }
}
