// Stand-in for the toast plug-in's abstractions: how long a toast stays, and the toast maker.
namespace Plugin.Toast.Abstractions
{
    public enum ToastLength
    {
        Short,
        Long
    }

    public interface IToastPopUp
    {
        void ShowToastMessage(string message, ToastLength length = ToastLength.Short);
    }
}
