/*
 * Checks the login flag of the session state. A fresh StanSesji(null) answers false, and a service
 * call on it throws. A state built by Logowanie.Zaloguj answers true.
 */
using BO;
using Xunit;

namespace KPWeb.Tests
{
    [Collection("Baza")]
    public class SesjaTests
    {
        private readonly BazaTestowa baza;

        public SesjaTests(BazaTestowa baza)
        {
            this.baza = baza;
        }

        [Fact]
        public void CzyZalogowany_FalszNaNowymStanie_PrawdaPoZalogowaniu()
        {
            Assert.False(Logowanie.Usluga(new StanSesji(null)).Common_CzyZalogowany());
            Assert.True(Logowanie.Usluga(Logowanie.Zaloguj(baza, "SES", ("PR_ADMIN", 1))).Common_CzyZalogowany());
        }

        [Fact]
        public void MetodaNaNowymStanie_OdpowiadaNiezalogowany()
        {
            // Koszty_GetSzukaj is called with no login and must throw BOException with Kod "80001"
            // instead of returning data.
            var ex = Assert.Throws<BOException>(() => Logowanie.Usluga(new StanSesji(null)).Koszty_GetSzukaj());
            Assert.Equal("80001", ex.Kod);
        }
    }
}
