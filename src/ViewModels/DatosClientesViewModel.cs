/*
 * Gathers the details screen for one client and invoice: recent management records, stored photos,
 * home and work locations, and phone numbers. The constructor reads the invoice and person keys
 * from the application properties and starts the loads. The bound collections and flags therefore
 * fill in after the page is already built. Navegar_Maps opens driving directions from the device
 * position to a stored location. The call command dials a tapped number.
 */
using Plugin.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VelroTia.Models;
using System.IO;
using Xamarin.Forms;
using VelroTia.Helpers;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Linq;
using System.Globalization;
using Xamarin.Essentials;

namespace VelroTia.ViewModels
{
    public class DatosClientesViewModel : BaseViewModel
    {

        /// <summary>
        /// Nothing in this class assigns Hoja or Cartera; they only hold what is set from outside.
        /// </summary>
        private HojaModel _hoja;
        private CarteraModel _cartera;
        private ObservableCollection<UltimasGestionesModel> _ultimasGestiones;
        private ObservableCollection<TelefonosGestorModel> _telefonosGestor;
        private ObservableCollection<String> _imagenes;
        /// <summary>
        /// Both flags start false and only CargaUbicaciones sets them, and only ever to true.
        /// </summary>
        private bool _tieneTrabajo;
        private bool _tieneCasa;

       
        public ICommand CallCommand { get; set; }
      

        public bool TieneTrabajo
        {
            get { return _tieneTrabajo; }
            set
            {
                _tieneTrabajo = value;
                OnPropertyChanged("TieneTrabajo");
            }
        }

        public bool TieneCasa
        {
            get { return _tieneCasa; }
            set
            {
                _tieneCasa = value;
                OnPropertyChanged("TieneCasa");
            }
        }

        public ObservableCollection<String> Imagenes
        {
            get { return _imagenes; }
            set
            {
                _imagenes = value;
                OnPropertyChanged("Imagenes");
            }
        }

        public ObservableCollection<UltimasGestionesModel> UltimasGestiones
        {
            get { return _ultimasGestiones; }
            set
            {
                _ultimasGestiones = value;
                OnPropertyChanged("UltimasGestiones");
            }
        }


        public ObservableCollection<TelefonosGestorModel> TelefonosGestor
        {
            get { return _telefonosGestor; }
            set
            {
                _telefonosGestor = value;
                OnPropertyChanged("TelefonosGestor");
            }
        }

        public HojaModel Hoja
        {
            get { return _hoja; }
            set
            {
                _hoja = value;
                OnPropertyChanged("Hoja");
            }
        }

        public CarteraModel Cartera
        {
            get { return _cartera; }
            set
            {
                _cartera = value;
                OnPropertyChanged("Cartera");
            }
        }

        public DatosClientesViewModel()
        {
            TieneCasa = false;
            TieneTrabajo = false;

            // The loads run on a background task started from the constructor, so the constructor
            // returns before any data arrives. They run in order; an exception in one skips the
            // ones after it and is only logged. The "GlobalFac" and "GlobalCodPersona" keys must
            // be set before the view model is created.
            Task tsk = new Task(async () =>
            {
                try
                {
                    await CargaGestiones(Application.Current.Properties["GlobalFac"].ToString());
                    await CargaImages(Application.Current.Properties["GlobalFac"].ToString());
                    await CargaUbicaciones(Application.Current.Properties["GlobalCodPersona"].ToString());
                    await CargaTelefonos(Application.Current.Properties["GlobalCodPersona"].ToString());
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            });
            tsk.Start();

            // Empty text is ignored, and any error while dialling is swallowed, so a failed call
            // gives no feedback.
            CallCommand = new Command<object>(async (param) =>
            { 
                try
                {
                    if (!String.IsNullOrEmpty(param.ToString()))
                    {
                        await Call(param.ToString());
                    }
                }
                catch (Exception)
                {}
            });

        }


        /// <summary>
        /// The records for the invoice are copied into a new collection that is assigned in one
        /// step.
        /// </summary>
        public async Task CargaGestiones(String _Fac)
        {
            var Gestiones_OBCO = new ObservableCollection<UltimasGestionesModel>();

            var Gestiones = await App.Database.ObtenerUltimasGestiones(_Fac);
            foreach (var Item in Gestiones)
            {
                Gestiones_OBCO.Add(Item);
            }
            UltimasGestiones = Gestiones_OBCO;
        }

        /// <summary>
        /// Phone numbers are looked up by person code, not by invoice.
        /// </summary>
        public async Task CargaTelefonos(String _codPersona)
        {

            var Telefonos_OBCO = new ObservableCollection<TelefonosGestorModel>();
         
            var Telefonos =  await App.Database.ObtenerTelefonosGestor(_codPersona);
            foreach (var Item in Telefonos)
            {
                Telefonos_OBCO.Add(Item);
            }
            TelefonosGestor = Telefonos_OBCO;
        }

        /// <summary>
        /// TIPO "1" marks a home address and "2" a work address; other values are ignored. For rows
        /// with TIPO "1" and "3", only TieneCasa becomes true.
        /// </summary>
        public async Task CargaUbicaciones(String _cliente)
        {
            try
            {
                List<UbicacionesModel> ubicaciones = await App.Database.ObtenerUbicaciones(_cliente);
                if (ubicaciones.Count > 0)
                {
                    foreach (var item in ubicaciones)
                    {
                        if (item.TIPO == "1")
                        { 
                            TieneCasa = true;
                        }
                        else if (item.TIPO == "2")
                        {
                            TieneTrabajo = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                
            }

        }

        /// <summary>
        /// _tipo picks which stored location to open for the client; when none exists, nothing
        /// opens.
        /// </summary>
        public async Task Navegar_Maps(String _codcliente, string _tipo)
        {
            try
            {
                // If getting the current position fails, the last known position is used instead.
                // Anything that throws there goes on to the caller, which shows it.
                Location ubiactual = new Location();
                try
                {
                    ubiactual = await ObtenerUbicacionActual();
                }
                catch (Exception)
                {
                    ubiactual = await ObtenerUltimaUbicacion();
                }

                UbicacionesModel ubicacion = await App.Database.ObtenerUbicacion(_codcliente, _tipo);
                if (ubicacion != null)
                {
                    // The device coordinates are formatted with the invariant culture so the
                    // decimal separator is always a dot. A comma there would split the "lat,long"
                    // pair. The stored LATITUD and LONGITUD values are appended as they are.
                    Device.OpenUri(new Uri("http://maps.google.com/maps?saddr=" + ubiactual.Latitude.ToString(CultureInfo.InvariantCulture) + "," + ubiactual.Longitude.ToString(CultureInfo.InvariantCulture) + "&daddr=" + ubicacion.LATITUD + "," + ubicacion.LONGITUD + "&mode=driving"));
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Scans the app data folder and all of its subfolders. Extensions are matched
        /// case-sensitively, so ".JPG" and ".png" files are left out.
        /// </summary>
        public async Task CargaImages(String _Fac)
        {
            var Images_OBCO = new ObservableCollection<String>();
            var pictures = Directory.EnumerateFiles(FileSystem.AppDataDirectory, "*.*", SearchOption.AllDirectories)
                .Where(s => s.EndsWith(".jpg") || s.EndsWith(".bmp") || s.EndsWith(".jpeg"));

            foreach (var Item in pictures)
            {
                // A photo belongs to the invoice when its file name contains the invoice code.
                if (Path.GetFileName(Item).Contains(_Fac))
                {
                    Images_OBCO.Add(Item);
                }
            }
            Imagenes = Images_OBCO;
        }

        /// <summary>
        /// Both catch blocks swallow the error, so the caller cannot tell whether the dialler
        /// opened.
        /// </summary>
        public async Task Call(string number)
        {
            try
            {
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
