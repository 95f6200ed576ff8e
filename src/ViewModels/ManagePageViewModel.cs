/*
 * Holds no state or behavior beyond what BaseViewModel supplies.
 */
using VelroTia.Models;
using VelroTia.Helpers;
using Xamarin.Forms;
using Newtonsoft.Json;
namespace VelroTia.ViewModels
{
    public class ManagePageViewModel : BaseViewModel
    {
        public ManagePageViewModel()
        {

        }
    }
}
