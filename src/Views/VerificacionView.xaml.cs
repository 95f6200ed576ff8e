/*
 * Records a verification visit for a client: a rating, an observation, the device location and
 * photos. Client code, vendor code and server address are read from
 * Application.Current.Properties. Photo capture, location refresh and upload are handed to
 * VerificacionViewModel, and the record is stored through App.Database. OnAppearing builds a fresh
 * view model each time and restores the observation that BtnCapturaFoto_OnClicked stashed under
 * "AuxObservacion" before opening the camera. Saving is confirmed and checked field by field,
 * written locally, uploaded when reachable, and then the stash is cleared and navigation returns
 * to the root page.
 */
using System;
using System.Collections.Generic;
using VelroTia.Models;
using VelroTia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelroTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerificacionView : ContentPage
    {
        /// <summary>
        /// Public field rather than a property; it is replaced on every appearance, so nothing held
        /// by an earlier instance carries over.
        /// </summary>
        public VerificacionViewModel VerificacionViewModel;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            VerificacionViewModel = new VerificacionViewModel();
            BindingContext = VerificacionViewModel;
            // If the stored value is null, ToString throws, the exception is swallowed, and the
            // text box keeps its current text.
            if (Application.Current.Properties.ContainsKey("AuxObservacion"))
            {
                try
                {
                    txtObservaciones.Text = Application.Current.Properties["AuxObservacion"].ToString();
                }
                catch (Exception)
                {
                    //ignored
                }
            }
        }
        public VerificacionView()
        {
            InitializeComponent();
            
        }

        private async void BtnCapturaFoto_OnClicked(object sender, EventArgs e)
        {
            try
            {
                if (Application.Current.Properties.ContainsKey("GlobalCodPersona"))
                {
                    // Saved before the camera opens so that OnAppearing can put the text back when
                    // the page shows again.
                    Application.Current.Properties["AuxObservacion"] = txtObservaciones.Text;
                    var opcion = 0;
                    // Result codes as handled here: 0 means no camera permission, 2 means the
                    // four-image limit was reached, and any other value shows no alert.
                    opcion = await VerificacionViewModel.CapturarFotoAsync(Application.Current.Properties["GlobalCodPersona"].ToString());
                    if (opcion == 0)
                    {
                        await DisplayAlert("Error", "No cuenta con permisos para la camara", "OK");
                    } else if (opcion == 2)
                    {
                        await DisplayAlert("Maximo 4 imagenes", "La verificacion solo puede contar con 4 imagenes", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Error", "No se pudo cargar la variable GlobalCodPersona", "OK");
                    // Returning here skips the image reload below, which would index the missing
                    // key and throw.
                    return;
                }
                // Runs after every capture result, including a refused one, so the list always
                // reflects the images stored for this client.
                await VerificacionViewModel.CargaImagenes(Application.Current.Properties["GlobalCodPersona"].ToString());
            }
            catch (Exception error)
            {
                await DisplayAlert("Error", error.ToString(), "OK");
            }

        }

        private async void BtnNuevaUbi_OnClicked(object sender, EventArgs e)
        {
            try
            {
                await VerificacionViewModel.ActualizaUbicacion();
            }
            catch (Exception error)
            {
                await DisplayAlert("Error", error.ToString(), "OK");
            }
        }

        private async void ListViewImagenesVerif_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The as cast yields null for anything that is not an ImagenesVerificacionModel, and
            // such a selection is ignored.
            var imagenSelecionada = e.SelectedItem as ImagenesVerificacionModel;
            if (imagenSelecionada != null)
                await Navigation.PushModalAsync(new ViewerDelete(imagenSelecionada.ubicacionImagen));
        }

        private async void BtnGrabar_OnClicked(object sender, EventArgs e)
        {
            // Nothing happens unless the user answers "Si".
            if (await DisplayAlert("Confirmar!!", "Esta seguro que desea Grabar, Enviar y dar por terminada la Verificacion", "Si", "No"))
            {
                var ip = "";
                // Checks run in a fixed order: rating, then observation, then both coordinates.
                // The first missing field shows its own alert and nothing is saved.
                if (VerificacionPK.SelectedItem != null)
                {
                    if (!string.IsNullOrEmpty(txtObservaciones.Text))
                    {
                        if (!string.IsNullOrEmpty(txtlatitud.Text) && !string.IsNullOrEmpty(txtlongitud.Text))
                        {
                            try
                            {
                                VerificacionViewModel.IsBusy = true;
                                var calificacion = 0;
                                var objHistoriaPersonaModel = new HistoriaPersonaModel();
                                var seleccionado = VerificacionPK.SelectedItem as string;
                                // BUENO gives 4, REGULAR gives 2 and MALO gives 1; any other
                                // string leaves the rating at 0.
                                switch (seleccionado)
                                {
                                    case "BUENO":
                                        calificacion = 4;
                                        break;
                                    case "REGULAR":
                                        calificacion = 2;
                                        break;
                                    case "MALO":
                                        calificacion = 1;
                                        break;
                                }
                                // The indexer throws if "GlobalCodPersona", "CodVenGlobal" or "IP"
                                // is absent; the catch below clears the busy flag and shows the
                                // exception.
                                objHistoriaPersonaModel.COD_PERSONA = Application.Current.Properties["GlobalCodPersona"].ToString();
                                objHistoriaPersonaModel.COD_PERSONA_AGE = Application.Current.Properties["CodVenGlobal"].ToString();
                                objHistoriaPersonaModel.COD_TIPO_PERSONA = "CLI";
                                objHistoriaPersonaModel.COD_TIPO_PERSONA_AGE = "VEN";
                                objHistoriaPersonaModel.EMPRESA = 2;
                                objHistoriaPersonaModel.TIPO_AREA = "V";
                                objHistoriaPersonaModel.SOLICITUD = "";
                                // Month first with a 24-hour clock, taken from the device's local
                                // time.
                                objHistoriaPersonaModel.FECHA = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                objHistoriaPersonaModel.OBSERVACIONES = txtObservaciones.Text;
                                objHistoriaPersonaModel.LATITUD_VER = Convert.ToDouble(txtlatitud.Text);
                                objHistoriaPersonaModel.LONGITUD_VER = Convert.ToDouble(txtlongitud.Text);
                                objHistoriaPersonaModel.TIPO_CONTACTO = 2;
                                objHistoriaPersonaModel.CALIFICACION = calificacion;
                                // The record is written locally as unsynchronized before any
                                // network attempt, so it exists on the device even when the upload
                                // fails.
                                objHistoriaPersonaModel.SINCRONIZADO = "N";
                                await App.Database.GrabaVerificacionRealizada(objHistoriaPersonaModel);
                                ip = Application.Current.Properties["IP"].ToString();
                                // The upload is attempted only when CheckInternet succeeds for the
                                // stored address. Only an exact "OK" reply counts as success.
                                if (VerificacionViewModel.CheckInternet(ip))
                                {
                                    if (await VerificacionViewModel.SincronizaVerificacion(ip, objHistoriaPersonaModel) == "OK")
                                    {
                                        objHistoriaPersonaModel.SINCRONIZADO = "S";
                                        await DisplayAlert("Verificacion Grabada", "Verificacion Grabada y sincronizada Exitosamente", "OK");
                                    }
                                    else
                                    {
                                        // Saved on the device, it is sent with the next sync.
                                        await DisplayAlert("Verificacion Grabada", "Verificacion Grabada Exitosamente, no se pudo sincronizar", "OK");
                                    }
                                }
                                else
                                {
                                    await DisplayAlert("Verificacion Grabada", "Verificacion Grabada Exitosamente", "OK");
                                }
                                // Runs on every successful path, whether the upload happened,
                                // failed or was skipped.
                                await App.Database.ActualizaVerificacion(objHistoriaPersonaModel.COD_PERSONA);
                                // Clearing the stash keeps the next verification from starting
                                // with this observation.
                                if (Application.Current.Properties.ContainsKey("AuxObservacion"))
                                {
                                    Application.Current.Properties.Remove("AuxObservacion");
                                }

                                // The busy flag is cleared before navigating away, so it does not
                                // stay set on the view model.
                                VerificacionViewModel.IsBusy = false;
                                await Navigation.PopToRootAsync(true);
                            }
                            catch (Exception error)
                            {
                                // If the failure comes after GrabaVerificacionRealizada, the local
                                // record is already written even though an error is shown.
                                VerificacionViewModel.IsBusy = false;
                                await DisplayAlert("Error", error.ToString(), "OK");
                            }
                        }
                        else
                        {
                            await DisplayAlert("Ubicacion Vacia!!", "Presione el boton actualizar ubicación, para obtener una nueva georeferencia", "OK");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Observacion Vacía!!", "Debe poner una observacion antes de grabar la verificacion", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Calificacion Vacía!!", "Debe elegir una calificación para la Verificación", "OK");
                }
            }
        }
    }
}
