/*
 * Backs the main screen: a login checked against the local database, and a full download of the
 * collector's data from REST endpoints into that database. Each download stage has a visibility
 * flag and a color string. The constructor hides all of them and paints them Red; SincronizaDatos
 * shows them and turns each Green as its stage completes, so the screen shows how far a run got.
 * LoginTask writes the user, the uppercased second credential and the person type into
 * Application.Current.Properties, where IndicadoresViewModel reads TipoPersGlobal, and a
 * successful sync records the collector under AuxUser.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

using VelroTia.Helpers;
using VelroTia.Models;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace VelroTia.ViewModels
{
    public class MainPageViewModel : BaseViewModel
    {
        
        /// <summary>
        /// One flag per sync stage; the view binds to the public properties below, not to these
        /// fields.
        /// </summary>
        private bool _hrVisible;
        private bool _carteraVisible;
        private bool _telefonosVisible;
        private bool _tuVisible;
        private bool _tgVisible;
        private bool _ugVisible;
        private bool _usVisible;
        private bool _imVisible;
        private bool _vfVisible;
        private bool _imvfVisible;
        private bool _geovisible;

        /// <summary>
        /// Color names are kept as strings ("Red" or "Green") and bound straight to the view.
        /// </summary>
        private string _hrColor;
        private string _carteraColor;
        private string _tuColor;
        private string _tgColor;
        private string _ugColor;
        private string _usColor;
        private string _imColor;
        private string _vfColor;
        private string _geoColor;
        private string _tlfColor;
        /// <summary>
        /// Every property here follows one pattern: store the field, then raise OnPropertyChanged
        /// with a name that must match the property exactly, or the binding never refreshes.
        /// </summary>
        public string TlfColor
        {
            get => _tlfColor;
            set
            {
                _tlfColor = value;
                OnPropertyChanged("TlfColor");
            }
        }
        public bool TelefonosVisible
        {
            get => _telefonosVisible;
            set
            {
                _telefonosVisible = value;
                OnPropertyChanged("TelefonosVisible");
            }
        }
        public string GeoColor
        {
            get => _geoColor;
            set
            {
                _geoColor = value;
                OnPropertyChanged("GeoColor");
            }
        }
        public bool Geovisible
        {
            get => _geovisible;
            set
            {
                _geovisible = value;
                OnPropertyChanged("Geovisible");
            }
        }
        public string TUColor
        {
            get => _tuColor;
            set
            {
                _tuColor = value;
                OnPropertyChanged("TUColor");
            }
        }
        public string TGColor
        {
            get => _tgColor;
            set
            {
                _tgColor = value;
                OnPropertyChanged("TGColor");
            }
        }
        public string UGColor
        {
            get => _ugColor;
            set
            {
                _ugColor = value;
                OnPropertyChanged("UGColor");
            }
        }
        public string USColor
        {
            get => _usColor;
            set
            {
                _usColor = value;
                OnPropertyChanged("USColor");
            }
        }
        public string IMColor
        {
            get => _imColor;
            set
            {
                _imColor = value;
                OnPropertyChanged("IMColor");
            }
        }
        public string VFColor
        {
            get => _vfColor;
            set
            {
                _vfColor = value;
                OnPropertyChanged("VFColor");
            }
        }
        public string CarteraColor
        {
            get => _carteraColor;
            set
            {
                _carteraColor = value;
                OnPropertyChanged("CarteraColor");
            }
        }
        public string HRColor
        {
            get => _hrColor;
            set
            {
                _hrColor = value;
                OnPropertyChanged("HRColor");
            }
        }
        public bool IMVFVisible
        {
            get => _imvfVisible;
            set
            {
                _imvfVisible = value;
                OnPropertyChanged("IMVFVisible");
            }
        }
        public bool VFVisible
        {
            get => _vfVisible;
            set
            {
                _vfVisible = value;
                OnPropertyChanged("VFVisible");
            }
        }
        public bool IMVisible
        {
            get => _imVisible;
            set
            {
                _imVisible = value;
                OnPropertyChanged("IMVisible");
            }
        }
        public bool USVisible
        {
            get => _usVisible;
            set
            {
                _usVisible = value;
                OnPropertyChanged("USVisible");
            }
        }
        public bool UGVisible
        {
            get => _ugVisible;
            set
            {
                _ugVisible = value;
                OnPropertyChanged("UGVisible");
            }
        }
        public bool TGVisible
        {
            get => _tgVisible;
            set
            {
                _tgVisible = value;
                OnPropertyChanged("TGVisible");
            }
        }
        public bool TUVisible
        {
            get => _tuVisible;
            set
            {
                _tuVisible = value;
                OnPropertyChanged("TUVisible");
            }
        }
        public bool CarteraVisible
        {
            get => _carteraVisible;
            set
            {
                _carteraVisible = value;
                OnPropertyChanged("CarteraVisible");
            }
        }
        public bool HRVisible
        {
            get => _hrVisible;
            set
            {
                _hrVisible = value;
                OnPropertyChanged("HRVisible");
            }
        }
        /// <summary>
        /// Starting state: every stage hidden and Red. IMVFVisible is not touched, so it keeps the
        /// default false.
        /// </summary>
        public MainPageViewModel()
        {

            HRVisible = false;
            CarteraVisible = false;
            Geovisible = false;
            TGVisible = false;
            TUVisible = false;
            IMVisible = false;
            USVisible = false;
            UGVisible = false;
            VFVisible = false;
            TelefonosVisible = false;
            HRColor = "Red";
            CarteraColor = "Red";
            TGColor = "Red";
            TUColor = "Red";
            IMColor = "Red";
            USColor = "Red";
            UGColor = "Red";
            VFColor = "Red";
            GeoColor = "Red";
            TlfColor = "Red";
        }
        /// <summary>
        /// Runs ten stages strictly in order, each awaited before the next: hoja, cartera,
        /// ubicaciones, tiposubicaciones, tiposgestiones, ultimasgestiones, usuarios, the image
        /// archive, verificaciones and telefonos. The first failure jumps to the catch, so later
        /// stages do not run and keep their Red color, which shows the user where the run stopped.
        /// </summary>
        public async Task<string> SincronizaDatos(String UriBase, String Gestor)
        {
            // The screen is kept on for the whole sync and released after the catch.
            DeviceDisplay.KeepScreenOn = true;
            HRVisible = true;
            CarteraVisible = true;
            Geovisible = true;
            TGVisible = true;
            TUVisible = true;
            IMVisible = true;
            USVisible = true;
            UGVisible = true;
            VFVisible = true;
            TelefonosVisible = true;
            IsBusy = true;
            String sync_result = "";
            try
            {
                HttpHelper service = new HttpHelper();
                DownloadHttpHelper downloader = new DownloadHttpHelper();
                // Per-collector endpoints append the uppercased Gestor: with UriBase "base/" and
                // Gestor "ab1" the request path is "base/hoja/AB1". UriBase must therefore end
                // with a separator.
                List<HojaModel> _hoja = JsonConvert.DeserializeObject<List<HojaModel>>(await service.GetRestServiceDataAsync(UriBase + "hoja/" + Gestor.ToUpper()));
                foreach (HojaModel hr in _hoja)
                {
                    
                    // Rows are saved one at a time, and this method never empties the tables
                    // first, so how repeated rows are treated depends on the Graba methods.
                    await App.Database.GrabaHR(hr);
                }
                // Each color turns Green only after every row of its stage has been saved.
                HRColor = "Green";
                List<CarteraModel> _cartera = JsonConvert.DeserializeObject<List<CarteraModel>>(await service.GetRestServiceDataAsync(UriBase + "cartera/" + Gestor.ToUpper()));
                foreach (CarteraModel cart in _cartera)
                {
                    await App.Database.GrabaCartera(cart);
                }
                CarteraColor = "Green";
                List<UbicacionesModel> _geo = JsonConvert.DeserializeObject<List<UbicacionesModel>>(await service.GetRestServiceDataAsync(UriBase + "ubicaciones/" + Gestor.ToUpper()));
                foreach (UbicacionesModel geo in _geo)
                {
                    await App.Database.GrabaUbicacion(geo);
                }
                GeoColor = "Green";
                // Catalog endpoints such as this one, tiposgestiones and usuarios take no
                // collector segment.
                List<TiposUbicacionesModel> _tipoubi = JsonConvert.DeserializeObject<List<TiposUbicacionesModel>>(await service.GetRestServiceDataAsync(UriBase + "tiposubicaciones"));
                foreach (TiposUbicacionesModel tu in _tipoubi)
                {
                    await App.Database.GrabaTipoUbicacion(tu);
                }
                TUColor = "Green";
                List<TiposGestionesModel> _tipogestion = JsonConvert.DeserializeObject<List<TiposGestionesModel>>(await service.GetRestServiceDataAsync(UriBase + "tiposgestiones"));
                foreach (TiposGestionesModel tg in _tipogestion)
                {
                    await App.Database.GrabaTipoGestion(tg);
                }
                TGColor = "Green";
                List<UltimasGestionesModel> _ultimasgestiones = JsonConvert.DeserializeObject<List<UltimasGestionesModel>>(await service.GetRestServiceDataAsync(UriBase + "ultimasgestiones/" + Gestor.ToUpper()));
                foreach (UltimasGestionesModel ug in _ultimasgestiones)
                {
                    await App.Database.GrabaUltGestion(ug);
                }
                UGColor = "Green";
                List<UsersModel> _users = JsonConvert.DeserializeObject<List<UsersModel>>(await service.GetRestServiceDataAsync(UriBase + "usuarios"));
                foreach (UsersModel us in _users)
                {
                    await App.Database.GrabaUsuario(us); 
                }
                USColor = "Green";
                //------------------IMAGENES

                Byte[] _byte = await downloader.DownloadImageAsync(UriBase + "downloadimage/" + Gestor.ToUpper());
                // The image archive is downloaded whole as a byte array and handed to Unzip;
                // IMColor turns Green only after both awaits finish.
                await downloader.Unzip(_byte);

                IMColor = "Green";
                //---------------------------
                List<VerificacionesModel> _verificaciones = JsonConvert.DeserializeObject<List<VerificacionesModel>>(await service.GetRestServiceDataAsync(UriBase + "verificaciones/" + Gestor.ToUpper()));
                foreach (VerificacionesModel vf in _verificaciones)
                {
                    await App.Database.GrabaVerificacion(vf);
                }
                VFColor = "Green";


                List<TelefonosGestorModel> _telefonos = JsonConvert.DeserializeObject<List<TelefonosGestorModel>>(await service.GetRestServiceDataAsync(UriBase + "telefonos/" + Gestor.ToUpper()));
                foreach (TelefonosGestorModel tlf in _telefonos)
                {
                    await App.Database.GrabaTelefonosGestor(tlf);
                }
                TlfColor = "Green";
                // AuxUser is written only when every stage has succeeded, as the last step before
                // the success message.
                Application.Current.Properties["AuxUser"] = Gestor;
                sync_result = "DATOS SINCRONIZADOS EXITOSAMENTE";
            }
            catch (Exception err)
            {
                // The error text, including the stack trace from ToString, is returned instead of
                // thrown, so the caller tells success from failure by the returned string.
                sync_result = "ERROR----> <----" + err.ToString();
            }
            // These resets run whether the sync succeeded or not, since the catch absorbs every
            // exception.
            DeviceDisplay.KeepScreenOn = false;
            IsBusy = false;
            return sync_result;
        }

        /// <summary>
        /// Looks the user up with both arguments uppercased, so the letter case the user types does
        /// not matter to the lookup. Returns the USUARIO_ORACLE value on success, and an empty
        /// string when the record's USUARIO_ORACLE is empty or anything throws. If Login returned
        /// null, reading the field would throw and also end in the empty string.
        /// </summary>
        public async Task<string> LoginTask(String usuario, String contrasena)
        {
            UsersModel _usuario = new UsersModel();
            try
            {
                _usuario = await App.Database.Login(usuario.ToUpper(), contrasena.ToUpper());

                if (_usuario.USUARIO_ORACLE == "")
                {
                    // An empty string is the only failure signal callers get.
                    return "";
                }

                // Properties are written only after a match, so a failed login leaves earlier
                // values in place.
                Xamarin.Forms.Application.Current.Properties["UserGlobal"] = usuario.ToUpper();
                Xamarin.Forms.Application.Current.Properties["CodVenGlobal"] = contrasena.ToUpper();
                // TipoPersGlobal decides which indicator query IndicadoresViewModel runs.
                Xamarin.Forms.Application.Current.Properties["TipoPersGlobal"] = _usuario.TIPO;
                return _usuario.USUARIO_ORACLE;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
