/*
 * Gives each web service its session state, taken from the current ASP.NET session or passed in
 * together with an optional DMS adapter.
 */
using System.Web;
using System.Web.Services;
using ELDETEC.KPWeb.WSModule.Adapters;

namespace KPWeb
{
    /// <summary>Klasa bazowa usługi: stan sesji bieżącego użytkownika.</summary>
    public class Base : WebService
    {
        protected IStanSesji stanSesji;

        public Base()
        {
            // Outside an HTTP request the session is null, and StanSesji then keeps its values in
            // memory.
            stanSesji = new StanSesji(HttpContext.Current?.Session);
        }

        public Base(IStanSesji stanSesji, IDmsAdapter dmsAdapter)
        {
            this.stanSesji = stanSesji;
            // A null adapter leaves whatever adapter the state already holds.
            if (dmsAdapter != null)
                stanSesji.dmsAdapter = dmsAdapter;
        }
    }
}
