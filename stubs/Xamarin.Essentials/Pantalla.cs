// Stand-in for the phone's own apps (dialer, browser, mail): what they would open is shown on the
// terminal screen through the "Pantalla" message that the terminal platform listens to.
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    static class Pantalla
    {
        static readonly object remitente = new object();

        public static void Mostrar(string texto)
        {
            MessagingCenter.Send<object, string>(remitente, "Pantalla", texto);
        }
    }
}
