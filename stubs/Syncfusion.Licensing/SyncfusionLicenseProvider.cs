// Stand-in for Syncfusion.Licensing: the licence check stays in force and no key passes it (there
// is no valid key here). As with unlicensed controls, the controls keep working, and the screen is
// told once, on the first registration, that the licence is not valid.
using System.Threading;
using Xamarin.Forms;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static readonly object remitente = new object();
        static int avisado;

        public static void RegisterLicense(string licenseKey)
        {
            if (Interlocked.Exchange(ref avisado, 1) == 0)
            {
                MessagingCenter.Send<object, string>(remitente, "Pantalla",
                    "Licencia de Syncfusion no válida: los controles funcionan sin licencia");
            }
        }
    }
}
