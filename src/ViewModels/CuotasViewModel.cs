/*
 * Loads the instalments of one voucher into CuotasModels and later writes contact data back to
 * them. cargaCuotas goes to the server only when the local database has no instalments for the
 * voucher. It saves the downloaded rows, then shows only those that CuotasSinSincronizar returns.
 * Its string result signals the outcome, and the screen-on and busy flags are reset in every case.
 * ActualizaCuotas works on the list that cargaCuotas last assigned.
 */
using VelroTia.Helpers;
using VelroTia.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace VelroTia.ViewModels
{
    public class CuotasViewModel : BaseViewModel
    {
        private ObservableCollection<CuotasModel> _cuotasModels;

        public ObservableCollection<CuotasModel> CuotasModels
        {
            get { return _cuotasModels; }
            set
            {
                _cuotasModels = value;
                OnPropertyChanged("CuotasModels");
            }
        }

        /// <summary>
        /// Returns "0" when the server sends no instalments, "Error" when a row fails to save, "OK"
        /// on success, or the exception text.
        /// </summary>
        public async Task<String> cargaCuotas(String _codComprobante)
        {
            //Hay que dejarla prendida mientras carga la pagina de detalles
            DeviceDisplay.KeepScreenOn = true;
            IsBusy = true;

            try
            {
                    var cuota_OBCO = new ObservableCollection<CuotasModel>();

                    // A non-zero local count skips the download entirely, so rows already stored
                    // are never fetched again.
                    if (await App.Database.ObtenerCantidadCuotas(_codComprobante) == 0)
                    {
                        var client = new HttpHelper();
                        // For voucher "A1" and user "u" the request goes to the stored IP value
                        // followed by "/api/cuotas/A1/u".
                        String R = await client.GetRestServiceDataAsync(Application.Current.Properties["IP"]?.ToString() + "/api/cuotas/" + _codComprobante + "/" + Application.Current.Properties["UserGlobal"].ToString());
                        List<CuotasModel> Cuotas = JsonConvert.DeserializeObject<List<CuotasModel>>(R);
                        if (Cuotas.Count == 0)
                        {
                            // This return comes before CuotasModels is assigned, so the list shown
                            // before stays unchanged.
                            return "0";
                        }

                        foreach (CuotasModel Item in Cuotas)
                        {
                            int x = await App.Database.GrabaCuotas(Item);
                            // Stops at the first row that is not saved. Rows already written are
                            // deleted, so the next call downloads them all again.
                            if (x <= 0)
                            {
                                await App.Database.EliminarCuotas(_codComprobante);
                                return "Error";
                            }
                        }
                    }
                    foreach (var item in await App.Database.CuotasSinSincronizar(_codComprobante))
                    {
                        cuota_OBCO.Add(item);
                    }

                    // Only unsynchronised rows are listed, which can be fewer than the number just
                    // downloaded.
                    CuotasModels = cuota_OBCO;
                    return "OK";
           
        }
            catch (Exception ex )
            {
                Console.WriteLine(ex);
                // The caller gets the exception text as the result; finally still clears the busy
                // and screen flags.
                return ex.ToString();
            }
            finally
            {
                IsBusy = false;
                DeviceDisplay.KeepScreenOn = false;
            }
         
    }

    public async Task<bool> ActualizaCuotas(string email, string celular)
        {
            // Every loaded instalment gets the same email and phone, changed in place before one
            // batch update.
            foreach (CuotasModel Item in CuotasModels)
            {
                Item.CELULAR = celular;
                Item.EMAIL = email;
            }
            int x = await App.Database.ActualizaCuotas(CuotasModels);
            // Any result of zero or more counts as success, including zero rows updated.
            if (x >= 0 )
            {
                return true;
            }
            else
            {
                return false;
            }

        }

    }
}
