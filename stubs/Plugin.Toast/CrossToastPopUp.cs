// Stand-in for the toast plug-in: the toast's text is shown, as it is, on the terminal screen
// through the "Pantalla" message.
using Plugin.Toast.Abstractions;
using Xamarin.Forms;

namespace Plugin.Toast
{
    public static class CrossToastPopUp
    {
        public static IToastPopUp Current { get; } = new Tostada();
    }

    class Tostada : IToastPopUp
    {
        public void ShowToastMessage(string message, ToastLength length = ToastLength.Short)
        {
            MessagingCenter.Send<object, string>(this, "Pantalla", message ?? "");
        }
    }
}
