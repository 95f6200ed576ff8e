/*
 * Shows one client's account, debt, home and job details, plus a spouse's job details, on a
 * carousel of pages, filled from either of two record models. Each constructor copies the record's
 * fields into named controls, formats numbers and dates through a BaseViewModel helper, and stores
 * the invoice and person code in the app-wide Properties dictionary. The map buttons later read
 * that person code from Properties, not from the record, and pass it to
 * DatosClienteViewModel.Navegar_Maps. The other handlers open a modal image viewer, push a
 * GestionPage, or dial a phone number taken from the tapped button.
 */
using System;
using System.Runtime.CompilerServices;
using VelroTia.Models;
using VelroTia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelroTia.Views
{
    public partial class DatosClienteView : CarouselPage
    {
        /// <summary>
        /// Used only by the two map handlers; neither constructor assigns it, so whoever creates
        /// the view must set it before those buttons are pressed.
        /// </summary>
        public ViewModels.DatosClientesViewModel DatosClienteViewModel;


        /// <summary>
        /// Fills every section from a HojaModel; the CarteraModel constructor below repeats the
        /// same field-to-control mapping, so a change to one must be copied to the other.
        /// </summary>
        public DatosClienteView(HojaModel hojaModel)
        {
            // Created only for its HelpConverterInt, HelpConverterDecimal and HelpConverterDate
            // formatting methods.
            BaseViewModel _base = new BaseViewModel();
            // Must come before any control access, because the named controls such as txtCedula
            // are created here and are null until it runs.
            InitializeComponent();
            txtCedula.Text = hojaModel.COD_PERSONA;
            txtcliente.Text = hojaModel.CLIENTE;
            txtDireccion.Text = hojaModel.DIRECCION_ACTUAL;
            txtVerificacion.Text = hojaModel.COMENTARIOS_VERIFICACION;
            txtEstCivil.Text = hojaModel.ESTADO_CIVIL;
            txtTelefono.Text = hojaModel.TLF_CLI;

            Documento.Text = hojaModel.FACTURA;
            Tramo.Text = hojaModel.TRAMO;
            // Counts and dates go through the converters, while FECHA_ULTIMO_PAGO below is
            // assigned as it stands.
            CuotasPagadas.Text = _base.HelpConverterInt(hojaModel.CUOTAS_PAGADAS);
            CuotasPendientes.Text = _base.HelpConverterInt(hojaModel.CUOTAS_PENDIENTES);
            Fechavencimiento.Text = _base.HelpConverterDate(hojaModel.FECHA_VENCIMIENTO);
            FechaUltimoPago.Text = hojaModel.FECHA_ULTIMO_PAGO;
            ValorCuota.Text = "$" + _base.HelpConverterDecimal(hojaModel.VALOR_CUOTA);
            SaldoVencido.Text = "$" + _base.HelpConverterDecimal(hojaModel.VALOR_CUOTA_VENCIDO);

            InteresMora.Text = "$" + _base.HelpConverterDecimal(hojaModel.IMORA);
            GastosCobranza.Text = "$" + _base.HelpConverterDecimal(hojaModel.GCOBRANZA);

            // The three amounts are added before formatting, so the total is converted once: 100
            // overdue plus 5 late interest plus 2 collection costs gives 107, shown as "$"
            // followed by the converter's text for 107.
            DeudaTotal.Text = "$" + _base.HelpConverterDecimal(hojaModel.VALOR_CUOTA_VENCIDO +
                                                               hojaModel.IMORA +
                                                               hojaModel.GCOBRANZA);


            SaldoCapitaliq.Text = "$" + _base.HelpConverterDecimal(hojaModel.SALDO_CAPITAL_LIQ);
            // The settlement section reuses IMORA and GCOBRANZA, so these two labels always match
            // InteresMora and GastosCobranza above.
            IntMoraLiq.Text = "$" + _base.HelpConverterDecimal(hojaModel.IMORA);
            GCobranzaLiq.Text = "$" + _base.HelpConverterDecimal(hojaModel.GCOBRANZA);
            TotAPagar.Text = "$" + _base.HelpConverterDecimal(hojaModel.TOTAL_PAGAR_LIQ);

            DireccionDV.Text = hojaModel.DIRECCION_CREDITO;
            // The location reference under the credit address is blanked rather than taken from
            // the record.
            RefUbiDV.Text = "";
            TipoViviendaDV.Text = hojaModel.VIVIENDA;
            NomDueñoDV.Text = hojaModel.NOMBRE_DUENO_CASA;
            TelfDueñoDV.Text = hojaModel.TELEFONO_CONYUGEH;
            TipoConstruccionDV.Text = hojaModel.TIPO_CONSTRUCCION;

            OcuLaboral.Text = hojaModel.OCU_LABORAL;
            NomEmpresa.Text = hojaModel.EMPRESA_TRABAJOH;
            Antiguedad.Text = hojaModel.ANTIGUEDAD;
            Cargo.Text = hojaModel.CARGO;
            NomJefe.Text = hojaModel.NOMBRE_JEFE;
            Ingresos.Text = "$" + _base.HelpConverterDecimal(hojaModel.INGRESOS);
            TelfEmpresa.Text = hojaModel.TELEFONO_EMPRESA;
            CelJefe.Text = hojaModel.CELULAR_JEFE;
            DirEmpresa.Text = hojaModel.DIRECCION_EMPRESA;
            RefUbi.Text = hojaModel.REFERENCIA_UBICACION_EMPRESA;

            OcuLaboralCY.Text = hojaModel.ACTIVIDAD_CON;
            NomEmpresaCY.Text = hojaModel.TRABAJO_CON;
            AntiguedadCY.Text = hojaModel.ANTIGUEDAD_CON;
            NomJefeCY.Text = hojaModel.NOMBRE_JEFE_CONYUGE;
            TelfEmpresaCY.Text = hojaModel.TELEFONO_CONYUGEH;
            CelJefeCY.Text = hojaModel.CELULAR_JEFE_CONYUGE;
            DirEmpresaCY.Text = hojaModel.DIRECCION_LABORAL_CONYUG;

            // These keys are overwritten each time this view is built, so they always hold the
            // most recently opened client; the map handlers depend on GlobalCodPersona being set
            // here.
            Xamarin.Forms.Application.Current.Properties["GlobalFac"] = hojaModel.FACTURA;
            Xamarin.Forms.Application.Current.Properties["GlobalCodPersona"] = hojaModel.COD_PERSONA;
            // Called last, after every field has been assigned.
            AsignaPlantillas();
        }

        /// <summary>
        /// Same mapping as the HojaModel constructor, reading the identically named fields of a
        /// CarteraModel.
        /// </summary>
        public DatosClienteView(CarteraModel carteraModel)
        {
            BaseViewModel _base = new BaseViewModel();
            InitializeComponent();
            txtCedula.Text = carteraModel.COD_PERSONA;
            txtcliente.Text = carteraModel.CLIENTE;
            txtDireccion.Text = carteraModel.DIRECCION_ACTUAL;
            txtVerificacion.Text = carteraModel.COMENTARIOS_VERIFICACION;
            txtEstCivil.Text = carteraModel.ESTADO_CIVIL;
            txtTelefono.Text = carteraModel.TLF_CLI;

            Documento.Text = carteraModel.FACTURA;
            Tramo.Text = carteraModel.TRAMO;
            CuotasPagadas.Text = _base.HelpConverterInt(carteraModel.CUOTAS_PAGADAS);
            CuotasPendientes.Text = _base.HelpConverterInt(carteraModel.CUOTAS_PENDIENTES);
            Fechavencimiento.Text = _base.HelpConverterDate(carteraModel.FECHA_VENCIMIENTO);
            FechaUltimoPago.Text = carteraModel.FECHA_ULTIMO_PAGO;
            ValorCuota.Text = "$" + _base.HelpConverterDecimal(carteraModel.VALOR_CUOTA);
            SaldoVencido.Text = "$" + _base.HelpConverterDecimal(carteraModel.VALOR_CUOTA_VENCIDO);

            InteresMora.Text = "$" + _base.HelpConverterDecimal(carteraModel.IMORA);
            GastosCobranza.Text = "$" + _base.HelpConverterDecimal(carteraModel.GCOBRANZA);

            DeudaTotal.Text = "$" + _base.HelpConverterDecimal(carteraModel.VALOR_CUOTA_VENCIDO +
                                                               carteraModel.IMORA +
                                                               carteraModel.GCOBRANZA);

            SaldoCapitaliq.Text = "$" + _base.HelpConverterDecimal(carteraModel.SALDO_CAPITAL_LIQ);
            IntMoraLiq.Text = "$" + _base.HelpConverterDecimal(carteraModel.IMORA);
            GCobranzaLiq.Text = "$" + _base.HelpConverterDecimal(carteraModel.GCOBRANZA);
            TotAPagar.Text = "$" + _base.HelpConverterDecimal(carteraModel.TOTAL_PAGAR_LIQ);

            DireccionDV.Text = carteraModel.DIRECCION_CREDITO;
            RefUbiDV.Text = "";
            TipoViviendaDV.Text = carteraModel.VIVIENDA;
            NomDueñoDV.Text = carteraModel.NOMBRE_DUENO_CASA;
            TelfDueñoDV.Text = carteraModel.TELEFONO_CONYUGEH;
            TipoConstruccionDV.Text = carteraModel.TIPO_CONSTRUCCION;

            OcuLaboral.Text = carteraModel.OCU_LABORAL;
            NomEmpresa.Text = carteraModel.EMPRESA_TRABAJOH;
            Antiguedad.Text = carteraModel.ANTIGUEDAD;
            Cargo.Text = carteraModel.CARGO;
            NomJefe.Text = carteraModel.NOMBRE_JEFE;
            Ingresos.Text = "$" + _base.HelpConverterDecimal(carteraModel.INGRESOS);
            TelfEmpresa.Text = carteraModel.TELEFONO_EMPRESA;
            CelJefe.Text = carteraModel.CELULAR_JEFE;
            DirEmpresa.Text = carteraModel.DIRECCION_EMPRESA;
            RefUbi.Text = carteraModel.REFERENCIA_UBICACION_EMPRESA;

            OcuLaboralCY.Text = carteraModel.ACTIVIDAD_CON;
            NomEmpresaCY.Text = carteraModel.TRABAJO_CON;
            AntiguedadCY.Text = carteraModel.ANTIGUEDAD_CON;
            NomJefeCY.Text = carteraModel.NOMBRE_JEFE_CONYUGE;
            TelfEmpresaCY.Text = carteraModel.TELEFONO_CONYUGEH;
            CelJefeCY.Text = carteraModel.CELULAR_JEFE_CONYUGE;
            DirEmpresaCY.Text = carteraModel.DIRECCION_LABORAL_CONYUG;

            // As in the other constructor, the latest client replaces any stored invoice and
            // person code.
            Xamarin.Forms.Application.Current.Properties["GlobalFac"] = carteraModel.FACTURA;
            Xamarin.Forms.Application.Current.Properties["GlobalCodPersona"] = carteraModel.COD_PERSONA;
            AsignaPlantillas();
        }

        async void ListViewImagenes_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The selected item's string form is passed to the viewer; SelectedItem is null when a
            // selection is cleared, and then nothing opens.
            if (e.SelectedItem != null)
                await Navigation.PushModalAsync(new Viewer(e.SelectedItem.ToString()));
        }

        /// <summary>
        /// Pushes onto the navigation stack rather than modally, so the page must be hosted in a
        /// NavigationPage for the push to work.
        /// </summary>
        private async void BtnMakeGestion_OnClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new GestionPage());
        }

        /// <summary>
        /// Passes "1" to Navegar_Maps; the work-location handler below is identical except that it
        /// passes "2".
        /// </summary>
        private async void BtnHomeUbi_OnClicked(object sender, EventArgs e)
        {
            // The key exists only after a constructor has stored it, so a missing key is reported
            // instead of throwing on the lookup.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("GlobalCodPersona"))
            {
                try
                {
                    // The stored value is an object, so it is turned back into a string before the
                    // call.
                    await DatosClienteViewModel.Navegar_Maps(Xamarin.Forms.Application.Current.Properties["GlobalCodPersona"].ToString(),"1");
                }
                catch (Exception ex)
                {
                    // ex.ToString() includes the exception type and stack trace, so the alert
                    // shows far more than the message alone.
                    await DisplayAlert("Error", ex.ToString(), "OK");
                }
            }
            else
            {
                await DisplayAlert("Error", "Propiedad Persona no esta cargada", "Ok");
            }
        }

        /// <summary>
        /// Same flow as the home handler, asking Navegar_Maps for the location selected by "2".
        /// </summary>
        private async void BtnWrkUbi_OnClicked(object sender, EventArgs e)
        {
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("GlobalCodPersona"))
            {
                try
                {
                    await DatosClienteViewModel.Navegar_Maps(Xamarin.Forms.Application.Current.Properties["GlobalCodPersona"].ToString(),"2");
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", ex.ToString(), "OK");
                }
            }
            else
            {
                await DisplayAlert("Error", "Propiedad Persona no esta cargada", "Ok");
            }
        }

        private async void ButtonTlf_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // The number to dial travels in the button's CommandParameter, which must be a
                // TelefonosGestorModel; a wrong type or a failed dial is shown to the user.
                var Num = ((TelefonosGestorModel) ((ImageButton) sender).CommandParameter).NUMERO_TELEFONO;
                PhoneDialer.Open(Num);
            }
            catch (Exception ex)
            {
                // The whole exception goes to the console log while the user sees only its
                // Message.
                Console.WriteLine(ex);
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }
    }
}
