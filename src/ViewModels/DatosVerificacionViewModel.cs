/*
 * Gathers image files saved under the app data directory whose names contain both the verification
 * code and the person code kept in application properties, and lets the view dial a phone number.
 * The constructor starts the scan only when both property keys exist and does not wait for it.
 * CargaImages builds a fresh collection and assigns it at the end, so the view is notified once
 * with the full list.
 */
using VelroTia.Models;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Essentials;

namespace VelroTia.ViewModels
{
    public class DatosVerificacionViewModel : BaseViewModel
    {
        private ObservableCollection<String> _imagenes;

        public ICommand CallCommand { get; set; }

        public ObservableCollection<string> Imagenes { get => _imagenes; set { _imagenes = value; OnPropertyChanged("Imagenes"); } }


        public DatosVerificacionViewModel()
        {


            // With either key missing, no scan starts and Imagenes stays null.
            if (Application.Current.Properties.ContainsKey("GlobalFacVer") && Application.Current.Properties.ContainsKey("GlobalCodPersona"))
            {
                var t = new Task(async () =>
                {
                    await CargaImages(Application.Current.Properties["GlobalFacVer"].ToString(), Application.Current.Properties["GlobalCodPersona"].ToString());
                });
                t.Start();
            }

            // A null parameter throws inside ToString and is absorbed by the empty catch, as are
            // failures from Call.
            CallCommand = new Xamarin.Forms.Command(async (param) =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(param.ToString()))
                    {
                        await Call(param.ToString());
                    }
                }
                catch (Exception)
                {

                }
            });
        }

        public async Task CargaImages(string _Fac, string _codPer)
        {
            ObservableCollection<string> imagenes = new ObservableCollection<string>();

            // The search walks every subfolder, and EndsWith is case-sensitive, so a name ending
            // in .JPG is not listed.
            var list = Directory.EnumerateFiles(FileSystem.AppDataDirectory, "*.*", SearchOption.AllDirectories)
                .Where(s => (s.EndsWith(".jpg") || s.EndsWith(".bmp") || s.EndsWith(".jpeg")));
            foreach (var item in list)
            {
                // Plain substring match on the file name: a short code like "12" also matches
                // "112".
                if (Path.GetFileName(item).Contains(_Fac) && Path.GetFileName(item).Contains(_codPer))
                { imagenes.Add(item); }
            }


            Imagenes = imagenes;
        }
        public async Task Call(string number)
        {
            try
            {
                // Call has no await, so it finishes synchronously; on devices without a dialer
                // nothing happens.
                PhoneDialer.Open(number);
            }
            catch (FeatureNotSupportedException)
            {
                // Phone Dialer is not supported on this device.
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }


    }
}
