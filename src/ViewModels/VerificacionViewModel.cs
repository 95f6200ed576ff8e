/*
 * Drives the screen for one verificacion: it holds the current coordinates as text, the photos
 * stored for the person and the entered observations. On construction it starts the location
 * lookup on the main thread and, separately, loads the photos for Properties["GlobalCodPersona"].
 * CapturarFotoAsync refuses a new photo once Images holds four, CargaImagenes refreshes Images
 * from the database, and SincronizaVerificacion posts the record and its photos and then saves it
 * locally as sent.
 */
using VelroTia.Helpers;
using VelroTia.Models;
using Plugin.FileUploader;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.FileUploader.Abstractions;
using Plugin.Media.Abstractions;

namespace VelroTia.ViewModels
{
    public class VerificacionViewModel : BaseViewModel
    {
        private ObservableCollection<string> _calificacion;
        private ObservableCollection<ImagenesVerificacionModel> _images;
        private string _latitud;
        private string _longitud;
        private string _observaciones;
        public ICommand CommandBorrar { get; set; }
        public string Observaciones
        {
            get => _observaciones;
            set
            {
                _observaciones = value;
                OnPropertyChanged("Observaciones");
            }
        }
        public string longitud
        {
            get => _longitud;
            set
            {
                _longitud = value;
                OnPropertyChanged("longitud");
            }
        }
        public string latitud
        {
            get => _latitud;
            set
            {
                _latitud = value;
                OnPropertyChanged("latitud");
            }
        }
        public ObservableCollection<ImagenesVerificacionModel> Images
        {
            get => _images;
            set
            {
                _images = value;
                OnPropertyChanged("Images");
            }
        }
        public ObservableCollection<string> Calificacion
        {
            get => _calificacion;
            set
            {
                _calificacion = value;
                OnPropertyChanged("Calificacion");
            }
        }
        public VerificacionViewModel()
        {
            // Images starts empty so that bindings and the Count check in CapturarFotoAsync never
            // see null before the photos load.
            Images = new ObservableCollection<ImagenesVerificacionModel>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // A null location throws here and is only logged, which leaves latitud and
                    // longitud null. Coordinates are formatted with the current culture, so the
                    // decimal separator may be a comma.
                    Location loc = await ObtenerUbicacionActual();
                    if (!string.IsNullOrEmpty(loc.Latitude.ToString()))
                    {
                        latitud = loc.Latitude.ToString();
                        longitud = loc.Longitude.ToString();
                    }
                    else
                    {
                        loc = await ObtenerUltimaUbicacion();
                        if (!string.IsNullOrEmpty(loc.Latitude.ToString()))
                        {
                            latitud = loc.Latitude.ToString();
                            longitud = loc.Longitude.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            });
            Task task = new Task(async () =>
            {
                // Needs Properties["GlobalCodPersona"] to be set before this view model is built;
                // failures are only logged.
                try
                {
                    await CargaImagenes(Xamarin.Forms.Application.Current.Properties["GlobalCodPersona"].ToString());
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            });
            task.Start();
        }
        /// <summary>
        /// Returns 2 when Images already holds four or more photos, 0 when no camera can take
        /// pictures, and 1 otherwise, including when the user cancels. A saved photo is written
        /// only to the database and is not added to Images, so the caller must run CargaImagenes
        /// for the count to change.
        /// </summary>
        public async Task<int> CapturarFotoAsync(string codPersona)
        {
            if (Images.Count < 4)
            {
                MediaFile file = null;
                try
                {
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported) { 
                        return 0; 
                    }
                    // The file name joins the person code with date and time parts that are not
                    // zero-padded, so month 3 and day 7 give "37". The photo is also saved to the
                    // album, compressed to quality 30 and capped at 2000 pixels on its longer
                    // side.
                    file = await CrossMedia.Current.TakePhotoAsync(
                        new StoreCameraMediaOptions
                        {
                            Name = codPersona + "_" + DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + "_" + DateTime.Now.Hour.ToString() + "-" + DateTime.Now.Minute.ToString() + "-" + DateTime.Now.Second.ToString(),
                            SaveToAlbum = true,
                            CompressionQuality = 30,
                            CustomPhotoSize = 50,
                            PhotoSize = PhotoSize.MaxWidthHeight,
                            MaxWidthHeight = 2000,
                            DefaultCamera = CameraDevice.Rear,
                        }
                    );
                    if (file != null)
                    {
                        // New images are stored with sincronizado "N" and the device path, and
                        // SincronizaVerificacion later uploads the file from that path.
                        ImagenesVerificacionModel img = new ImagenesVerificacionModel();
                        img.cod_persona = codPersona;
                        img.sincronizado = "N";
                        img.ubicacionImagen = file.Path;
                        await App.Database.GrabaImagenVerif(img);
                    }
                }
                catch (TaskCanceledException)
                {
                    // A canceled capture is handled like a user cancel and the method still
                    // returns 1; any other exception reaches the caller.
                    file = null;
                }
                return 1;
            }
            else
            {
                return 2;
            }
        }
        /// <summary>
        /// Replaces Images with a fresh collection of the stored photos and returns how many there
        /// are, 0 when there are none.
        /// </summary>
        public async Task<int> CargaImagenes(string _codPersona)
        {
            int valor = 0;
            ObservableCollection<ImagenesVerificacionModel> imagenes_OBCO = new ObservableCollection<ImagenesVerificacionModel>();
            var listado = await App.Database.ObtenerImagenes(_codPersona);
            foreach (var item in listado)
            {
                imagenes_OBCO.Add(item);
                valor++;
            }
            Images = imagenes_OBCO;
            return valor;
        }
        /// <summary>
        /// Unlike the constructor, this has no try block, so a failed or null location throws to
        /// the caller.
        /// </summary>
        public async Task ActualizaUbicacion()
        {
            Location loc = await ObtenerUbicacionActual();
            latitud = loc.Latitude.ToString();
            longitud = loc.Longitude.ToString();
        }
        /// <summary>
        /// Same as the sync screen's version, except the marked record is saved with
        /// GrabaVerificacionRealizada. Returns "OK" only when the server created it and took
        /// every photo.
        /// </summary>
        public async Task<string> SincronizaVerificacion(string Url, HistoriaPersonaModel _verificacionRealizada)
        {
            var rspBodega = "";
            var service = new HttpHelper();
            try
            {
                rspBodega = await service.PostJsonStringAsync<HistoriaPersonaModel>(Url + "/api/grabaverificacion", _verificacionRealizada);
                if (rspBodega == "Created")
                {
                    // Photos are looked up by COD_PERSONA. A single non-200 upload throws before
                    // the record is marked, so a retry posts the record and every photo again.
                    var imagenes = await App.Database.ObtenerImagenes(_verificacionRealizada.COD_PERSONA);
                    foreach (var img in imagenes)
                    {
                        var parameters = new Dictionary<string, string> { { "cedula", _verificacionRealizada.COD_PERSONA } };
                        FileUploadResponse reps = await CrossFileUploader.Current.UploadFileAsync(Url + "/api/UploadImage", new FilePathItem("file", img.ubicacionImagen), parameters);
                        if (reps.StatusCode != (int)HttpStatusCode.OK)
                        {
                            throw new HttpRequestException(reps.Message);
                        }
                        // A 500 ms pause follows each upload, so three photos add 1.5 seconds.
                        await Task.Delay(500);
                    }
                    _verificacionRealizada.SINCRONIZADO = "S";
                    await App.Database.GrabaVerificacionRealizada(_verificacionRealizada);
                    rspBodega = "OK";
                }
                else
                {
                    // Any reply other than "Created" is returned after this prefix, and nothing is
                    // saved locally.
                    rspBodega = "Verificacion no grabada: " + rspBodega;
                }
            }
            catch (Exception ex)
            {
                rspBodega = ex.ToString();
            }
            return rspBodega;
        }
        /// <summary>
        /// Convert an image file format to byte[].
        /// </summary>
        /// <param name="imagePath"></param>Path of your image file
        /// <returns></returns>Returns an array of type byte[].
        public static byte[] ConvertImageToByteArray(string imagePath)
        {
            // Reads the whole file into memory, one byte per ReadByte call; a missing path throws
            // from the FileStream constructor.
            byte[] imageData = null;
            using (FileStream fs = new FileStream(imagePath, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader binaryReader = new BinaryReader(fs))
                {
                    // The array is sized from the stream length, so a 0-byte file yields an empty
                    // array, not null.
                    imageData = new byte[binaryReader.BaseStream.Length];
                    for (int i = 0; i < binaryReader.BaseStream.Length; i++)
                    {
                        imageData[i] = binaryReader.ReadByte();
                    }
                }
            }
            return imageData;
        }
    }
}
