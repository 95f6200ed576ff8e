// Stand-in for Xamarin.Essentials PhoneDialer: the number the phone would dial is shown on the screen.
using System;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }
            Pantalla.Mostrar("Llamando a " + number);
        }
    }
}
