// Stand-in for Xamarin.Essentials Launcher: the address the phone would open is shown on the screen.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            Pantalla.Mostrar("Abriendo " + uri.AbsoluteUri);
            return Task.FromResult(true);
        }
    }
}
