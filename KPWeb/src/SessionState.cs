using BO;
using System.Web.SessionState;

namespace KPWeb
{
    /// <summary>Sesja ASP.NET jednego zalogowanego użytkownika (wpis w IStanSesji.Sesje).</summary>
    public class SessionState
    {
        private readonly HttpSessionState sesja;
        private BOUser user;

        public SessionState(HttpSessionState sesja)
        {
            this.sesja = sesja;
        }

        public void Abandon()
        {
            // Without an HTTP session sesja is null and Abandon does nothing.
            sesja?.Abandon();
        }

        public string ConnectionString { get; set; }

        /// <summary>Użytkownik sesji, trzymany też w sesji ASP.NET jako "User" (czyta go Common_Wyloguj).</summary>
        public BOUser User
        {
            get => user;
            set
            {
                user = value;
                // This is the same "User" key that StanSesji.User reads, so both see the same user
                // in one ASP.NET session.
                if (sesja != null)
                    sesja["User"] = value;
            }
        }

        public string Baza { get; set; }
        public string RozszerzenieKopiowanegoDokuemntu { get; set; }
    }
}
