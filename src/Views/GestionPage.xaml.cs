/*
 * Runs the screen that records a gestion for the comprobante and person held in
 * Application.Current.Properties. Each time the page appears, it builds a fresh GestionViewModel
 * and sets its type flags from the gestion name stored under AuxNomGestion. Saving checks the
 * inputs and reads the current location. It then builds a GestionesModel and, when a phone number
 * is given, a TelefonosModel, and stores them through App.Database. If the server answers, it
 * syncs the gestion and then, depending on the flags, the phone and deferred instalments. Check
 * handlers record where the client was found, and a separate button opens CuotasView only while
 * online.
 */
using System;
using VelroTia.ViewModels;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelroTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestionPage : ContentPage
    {
        /// <summary>
        /// Replaced on every OnAppearing and used as BindingContext, so flags set during one save
        /// do not carry into the next visit.
        /// </summary>
        public GestionViewModel GestionViewModel;

        /// <summary>
        /// Where the client was found: 0 until Casa (1) or Trabajo (2) is checked. Unchecking never
        /// resets it, so the most recent check wins.
        /// </summary>
        int lugarGestion;

        public GestionPage()
        {
            InitializeComponent();
            // Starts empty so the Contains checks in OnAppearing work on a non-null string when no
            // gestion type has been chosen.
            txtTipoGestion.Text = "";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A new instance rebuilds the date window, the reference list and all four flags with
            // their defaults before the checks below.
            GestionViewModel = new GestionViewModel();
            BindingContext = GestionViewModel;
            GestionViewModel.EsActualizacion = false;
            GestionViewModel.EsDiferimiento = false;

            // If the key is absent, the text keeps whatever it held before, which is "" on the
            // first visit.
            if (Application.Current.Properties.ContainsKey("AuxNomGestion"))
            {
                txtTipoGestion.Text = Application.Current.Properties["AuxNomGestion"].ToString();
            }

            // Only the first matching branch sets a flag, in this order, so a name containing both
            // "COMPROMISO" and "COBRADO" yields only EsCompromisoPago; matching is a
            // case-sensitive substring search.
            if (txtTipoGestion.Text.Contains("COMPROMISO") && !String.IsNullOrEmpty(txtTipoGestion.Text))
            {
                GestionViewModel.EsCompromisoPago = true;
            }
            else if (txtTipoGestion.Text.Contains("COBRADO") && !String.IsNullOrEmpty(txtTipoGestion.Text))
            {
                GestionViewModel.EsPago = true;
            }
            else if (txtTipoGestion.Text.Contains("*DIFERIMIENTO DE CUOTAS") && !String.IsNullOrEmpty(txtTipoGestion.Text))
            {
                GestionViewModel.EsDiferimiento = true;
            }
        }

        private async void SearchTipoGestionBtn_OnClicked(object sender, EventArgs e)
        {
            // This page reads AuxNomGestion only in OnAppearing, so a type stored there shows up
            // once this page appears again.
            await Navigation.PushModalAsync(new TipoGestionView());
        }

        private async void BtnGrabaGestion_OnClicked(object sender, EventArgs e)
        {
            // All three inputs must be filled: gestion type text, a contact picker selection and
            // an observation. Otherwise nothing is saved and only the final alert is shown.
            if (!String.IsNullOrEmpty(txtTipoGestion.Text) && GestionPk.SelectedItem != null && !String.IsNullOrEmpty(txtObsGestion.Text))
            {
                GestionViewModel.IsBusy = true;

                // Any exception in the save path ends in the catch below with IsBusy cleared and
                // the message shown; this includes a missing Application.Current.Properties key,
                // which makes the indexer throw KeyNotFoundException.
                try
                {
                    var ubicacionEstimada = await GestionViewModel.ObtenerUbicacionActual();

                    // A null location stops the save before anything is written locally.
                    if (ubicacionEstimada != null)
                    {
                        var objGestion = new Models.GestionesModel();
                        var objTelefonos = new Models.TelefonosModel();

                        objGestion.Sincronizado = "N";
                        objGestion.CODIGO_EMPRESA = 2;
                        objGestion.CODIGO_COMPROBANTE = Application.Current.Properties["GlobalFac"].ToString();
                        objGestion.TIPO_COMPROBANTE = "A0";
                        objGestion.CODIGO_TIPO_GESTION = Application.Current.Properties["AuxCodGestion"].ToString();
                        objGestion.CODIGO_AREA = "6";
                        objGestion.CODIGO_TIPO_PERSONA = "CLI";
                        objGestion.CODIGO_PERSONA = Application.Current.Properties["GlobalCodPersona"].ToString();
                        objGestion.TIPO_MAYOR_DETALLE = "D";
                        objGestion.ES_CLIENTE_UBICADO = lugarGestion;
                        // The commitment date is written day first, while FECHA_ADICION below is
                        // month first; it is cleared later unless EsCompromisoPago is set.
                        objGestion.FECHA_COMPROMISO_PAGO = DatePickerCompPago.Date.ToString("dd/MM/yyyy");
                        objGestion.OBSERVACIONES = txtObsGestion.Text;
                        objGestion.ADICIONADO_POR = "APP_MOVIL";
                        objGestion.CODIGO_USUARIO_GESTION = Application.Current.Properties["UserGlobal"].ToString();
                        // The location timestamp is moved back five hours and written month first:
                        // 15:20:00 becomes 10:20:00 on the same date, or on the previous date if
                        // the time was before 05:00. FECHA_TRANSACCION reuses the same string.
                        objGestion.FECHA_ADICION = ubicacionEstimada.Timestamp.AddHours(-5).ToString(@"MM/dd/yyyy HH:mm:ss");
                        objGestion.FECHA_TRANSACCION = objGestion.FECHA_ADICION;

                        objGestion.Latitud = ubicacionEstimada.Latitude;
                        objGestion.Longitud = ubicacionEstimada.Longitude;

                        if (!GestionViewModel.EsCompromisoPago)
                        {
                            objGestion.FECHA_COMPROMISO_PAGO = "";
                        }

                        if (!GestionViewModel.EsPago)
                        {
                            objGestion.VALOR_COBRADO = 0M;
                        }
                        else
                        {
                            // Parsed with the device's current culture: text that is not a number
                            // throws into the catch below, while a null Text converts to 0.
                            objGestion.VALOR_COBRADO = Convert.ToDecimal(txtvalCobrado.Text);
                        }

                        objGestion.LATITUD_GES = Convert.ToDecimal(ubicacionEstimada.Latitude);
                        objGestion.LONGITUD_GES = Convert.ToDecimal(ubicacionEstimada.Longitude);
                        objGestion.CONTACTO_GES = GestionPk.SelectedItem.ToString();
                        // The "D" format writes the battery value as plain digits with no
                        // separators.
                        objGestion.PORC_BATERIA_GES = GestionViewModel.Bateria().ToString("D");

                        //Revisa si esta llenando el campo de Telefono
                        if (!String.IsNullOrEmpty(txtnumfono.Text) && txtnumfono.Text.Length == 10)
                        {
                            // Set from the phone field, not from the gestion name, so
                            // EsActualizacion later decides whether the phone is synced.
                            GestionViewModel.EsActualizacion = true;

                            if (GestionViewModel.EsActualizacion)
                            {
                                objTelefonos.NUMERO_TELEFONO = txtnumfono.Text;
                                objTelefonos.COD_CLIENTE = objGestion.CODIGO_PERSONA;
                                objTelefonos.EMPRESA = objGestion.CODIGO_EMPRESA;
                                // The description embeds the chosen contact, so a contact of
                                // PADRES gives "**CELULAR PADRES**".
                                objTelefonos.DESCRIPCION = "**CELULAR " + objGestion.CONTACTO_GES + "**";
                                objTelefonos.FECHA_ULT_LLAMADA = "";
                                objTelefonos.TCT_CODIGO_EMPRESA = 0;
                                objTelefonos.TCT_CODIGO_TIPO_CONTACTO = 0;
                                objTelefonos.ADICIONADO_POR = objGestion.CODIGO_USUARIO_GESTION;
                                objTelefonos.FECHA_ADICION = objGestion.FECHA_ADICION;
                                objTelefonos.MODIFICADO_POR = "";
                                objTelefonos.NOMBRE_TABLA_ORIGEN = "APP_MOVIL";
                                objTelefonos.NOMBRE_CAMPO_ORIGEN = "COBRAX";
                                objTelefonos.COD_GARANTE = "";
                                objTelefonos.ESTADO = "";
                                objTelefonos.ES_PRINCIPAL = "";
                                objTelefonos.SINCRONIZADA = "N";

                                // The phone is saved before the gestion, and a zero result returns
                                // early, so no gestion is stored without its phone.
                                int grabaTeleCons = await App.Database.GrabaTelefono(objTelefonos);

                                if (grabaTeleCons == 0)
                                {
                                    GestionViewModel.IsBusy = false;
                                    await DisplayAlert("Error al grabar el telefono", "No se pudo grabar el nuevo numero telefonico, verifique los datos", "OK");

                                    return;
                                }

                            }
                            else
                            {
                                GestionViewModel.IsBusy = false;
                                await DisplayAlert("Sin telefono", "No puede existir una actualizacion de datos sin un telefono valido", "OK");

                                return;
                            }
                        }

                        // A positive result counts as a local save and triggers the follow-up
                        // updates below.
                        int grabaGestionCons = await App.Database.GrabaGestion(objGestion);

                        if (grabaGestionCons > 0)
                        {
                            // GestionaCartera runs only when GestionaHR returns zero or less.
                            int gestionaHrCons = await App.Database.GestionaHR(objGestion.CODIGO_COMPROBANTE);

                            if (gestionaHrCons <= 0)
                            {
                                await App.Database.GestionaCartera(objGestion.CODIGO_COMPROBANTE);
                            }
                        }

                        // The online check uses the base address stored under IP. Offline, the
                        // outcome depends only on the local save result in the last two branches.
                        if (GestionViewModel.CheckInternet(Application.Current.Properties["IP"].ToString()))
                        {
                            string respuesta = await GestionViewModel.SincronizaGestion(Application.Current.Properties["IP"].ToString(), objGestion);

                            if (respuesta == "OK")
                            {
                                // There are four outcomes by flag pair: phone only, phone plus
                                // deferral, deferral only, or neither. EsActualizacion comes from
                                // the phone field and EsDiferimiento from the gestion name.
                                if (GestionViewModel.EsActualizacion && !GestionViewModel.EsDiferimiento)
                                {
                                    string respuestaTel = await GestionViewModel.SincronizaTelefono(Application.Current.Properties["IP"].ToString(), objTelefonos);

                                    if (respuestaTel == "OK")
                                    {
                                        GestionViewModel.IsBusy = false;

                                        await DisplayAlert("Gestion Enviada", "Gestion Grabada y sincronizada Exitosamente, Telefono Agregado", "OK");
                                        await Navigation.PopToRootAsync(true);

                                        // Clearing AuxNomGestion means the next visit starts with
                                        // no remembered gestion type; elsewhere it is removed
                                        // without this check, since Remove on a missing key
                                        // returns false.
                                        if (Application.Current.Properties.ContainsKey("AuxNomGestion"))
                                        {
                                            Application.Current.Properties.Remove("AuxNomGestion");
                                        }
                                    }
                                    else
                                    {
                                        GestionViewModel.IsBusy = false;
                                        // The phone stays saved and is sent with the next sync.
                                        await DisplayAlert("Gestion Enviada", "Gestion Grabada y sincronizada Exitosamente, no se pudo sincronizar el Telefono", "OK");
                                        await Navigation.PopToRootAsync(true);
                                        Application.Current.Properties.Remove("AuxNomGestion");
                                    }
                                }
                                else if (GestionViewModel.EsActualizacion && GestionViewModel.EsDiferimiento)
                                {
                                    // Instalments are counted first because SincronizaDiferidas
                                    // returns "" when there are none, which would read as failure.
                                    int cuentaCuotasDiferidas = await GestionViewModel.CuentaCuotasDiferidas(Application.Current.Properties["GlobalFac"].ToString());

                                    if (cuentaCuotasDiferidas > 0)
                                    {
                                        // Instalments are synced before the phone, and if they
                                        // fail the phone is not sent.
                                        string respuestaCuotas = await GestionViewModel.SincronizaDiferidas(Application.Current.Properties["IP"].ToString(), Application.Current.Properties["GlobalFac"].ToString());

                                        if (respuestaCuotas == "OK")
                                        {
                                            string respuestaTel = await GestionViewModel.SincronizaTelefono(Application.Current.Properties["IP"].ToString(), objTelefonos);

                                            if (respuestaTel == "OK")
                                            {
                                                GestionViewModel.IsBusy = false;

                                                await DisplayAlert("Gestion Enviada", "Gestion Grabada y sincronizada Exitosamente, Telefono Agregado, Cuotas Grabadas", "OK");

                                                if (Application.Current.Properties.ContainsKey("AuxNomGestion"))
                                                {
                                                    Application.Current.Properties.Remove("AuxNomGestion");
                                                }

                                                await Navigation.PopToRootAsync(true);
                                            }
                                            else
                                            {
                                                GestionViewModel.IsBusy = false;
                                                await DisplayAlert("Gestion Enviada", "Gestion Grabada y sincronizada Exitosamente, Cuotas Grabadas, no se pudo sincronizar el Telefono", "OK");
                                                await Navigation.PopToRootAsync(true);
                                                Application.Current.Properties.Remove("AuxNomGestion");
                                            }
                                        }
                                        else
                                        {
                                            // The gestion is already synced here, but the page
                                            // stays open and AuxNomGestion is kept.
                                            GestionViewModel.IsBusy = false;
                                            await DisplayAlert("Error", "No se pudieron grabar las cuotas diferidas", "OK");
                                        }
                                    }
                                    else
                                    {
                                        GestionViewModel.IsBusy = false;
                                        // Reached with the gestion already saved and synced; only
                                        // the deferral is refused, and the page stays open.
                                        await DisplayAlert("Error", "No puede grabar una gestion de Diferimiento sin cuotas a diferir. Elija otra gestion o almenos seleccione una cuota", "OK");
                                    }
                                }
                                else if (!GestionViewModel.EsActualizacion && GestionViewModel.EsDiferimiento)
                                {
                                    int cuentaCuotasDiferidas = await GestionViewModel.CuentaCuotasDiferidas(Application.Current.Properties["GlobalFac"].ToString());

                                    if (cuentaCuotasDiferidas > 0)
                                    {
                                        string respuestaCuotas = await GestionViewModel.SincronizaDiferidas(Application.Current.Properties["IP"].ToString(), Application.Current.Properties["GlobalFac"].ToString());

                                        if (respuestaCuotas == "OK")
                                        {
                                            GestionViewModel.IsBusy = false;

                                            await DisplayAlert("Gestion Enviada", "Gestion Grabada y sincronizada Exitosamente, Cuotas Grabadas", "OK");

                                            if (Application.Current.Properties.ContainsKey("AuxNomGestion"))
                                            {
                                                Application.Current.Properties.Remove("AuxNomGestion");
                                            }

                                            await Navigation.PopToRootAsync(true);
                                        }
                                        else
                                        {
                                            GestionViewModel.IsBusy = false;

                                            // Unlike the combined case, a deferral failure here
                                            // still leaves the page, showing an error title over a
                                            // success text.
                                            await DisplayAlert("Error", "Gestion Grabada y sincronizada Exitosamente, no se pudieron grabar las cuotas diferidas", "OK");
                                            await Navigation.PopToRootAsync(true);
                                            Application.Current.Properties.Remove("AuxNomGestion");
                                        }
                                    }
                                    else
                                    {
                                        GestionViewModel.IsBusy = false;
                                        await DisplayAlert("Error", "No puede grabar una gestion de Diferimiento sin cuotas a diferir. Elija otra gestion o almenos seleccione una cuota", "OK");
                                    }
                                }
                                else
                                {
                                    GestionViewModel.IsBusy = false;

                                    await DisplayAlert("Gestion Enviada", "Gestion Grabada y sincronizada Exitosamente", "OK");
                                    await Navigation.PopToRootAsync(true);
                                    Application.Current.Properties.Remove("AuxNomGestion");
                                }
                            }
                            else if (grabaGestionCons > 0)
                            {
                                // The gestion sync returned something other than "OK"; this branch
                                // is reached when the local save above succeeded.
                                GestionViewModel.IsBusy = false;

                                // Saved on the device, it is sent with the next sync.
                                await DisplayAlert("Gestion Grabada", "Gestion Grabada Exitosamente, no se pudo sincronizar", "OK");
                                await Navigation.PopToRootAsync(true);
                                Application.Current.Properties.Remove("AuxNomGestion");
                            }
                            else
                            {
                                GestionViewModel.IsBusy = false;

                                // Neither the local save nor the sync succeeded, so the page stays
                                // open and the entry can be tried again.
                                await DisplayAlert("Error", "No se pudo grabar la Gestion", "OK");
                            }
                        }
                        else if (grabaGestionCons <= 0)
                        {
                            // Offline with a failed local save: the page stays open.
                            GestionViewModel.IsBusy = false;
                            await DisplayAlert("Error", "No se pudo grabar la Gestion", "OK");
                        }
                        else
                        {
                            GestionViewModel.IsBusy = false;
                            // Offline success: the gestion stays on the device with Sincronizado
                            // "N", and any phone or deferred instalments are not sent here.
                            await DisplayAlert("Gestion Grabada", "Gestion Grabada Exitosamente", "OK");
                            await Navigation.PopToRootAsync(true);
                            Application.Current.Properties.Remove("AuxNomGestion");
                        }
                    }
                    else
                    {
                        GestionViewModel.IsBusy = false;
                        await DisplayAlert("Error al grabar", "Debe Tener encendida la Ubicacion del teléfono", "OK");
                    }
                }
                catch (Exception exception)
                {
                    GestionViewModel.IsBusy = false;
                    await DisplayAlert("Error al grabar", exception.Message, "OK");
                }
            }
            else
            {
                await DisplayAlert("Error", "Asegurese de seleccionar poner un tipo de gestion, a quien deja el mensaje y una observación", "OK");
            }
        }

        private void Casa_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.IsChecked == true)
            {
                // Only a check sets the value, and Trabajo_OnStateChanged later overwrites it with
                // 2 if that option is checked.
                lugarGestion = 1;
            }
        }

        private void Trabajo_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.IsChecked == true)
            {
                lugarGestion = 2;
            }
        }

        private async void BtnDifiere_OnClicked(object sender, EventArgs e)
        {
            // Uses the view model created in OnAppearing, so this handler depends on the page
            // having appeared first.
            if (GestionViewModel.CheckInternet(Application.Current.Properties["IP"].ToString()))
            {
                await Navigation.PushModalAsync(new CuotasView());
                // The colour changes once the modal push completes, not when CuotasView is closed,
                // and OnAppearing does not reset it.
                btnDifiere.BackgroundColor = Color.LightSeaGreen;
            }
            else
            {
                await DisplayAlert("Error", "No tiene conexion a Internet, verifique e intente de nuevo", "Ok");
            }
        }
    }
}
