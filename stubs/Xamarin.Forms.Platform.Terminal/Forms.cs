// Stands in for the phone's Xamarin.Forms platform and screen: what a platform head's
// Forms.Init sets up (device services, timers, system resources, Application.Properties on disk).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Terminal
{
    /// <summary>The terminal's Forms.Init, called by the head first, with the app data folder.</summary>
    public static class Forms
    {
        /// <summary>The app data folder given to the last Init.</summary>
        public static string CarpetaDatos { get; private set; }

        /// <summary>Sets up Xamarin.Forms for this terminal; may be called again for a later run.</summary>
        public static void Init(string dataFolder)
        {
            CarpetaDatos = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(CarpetaDatos);
            Device.PlatformServices = new ServiciosTerminal();
            // The idiom is always Phone.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new InfoTerminal();
            Ticker.SetDefault(null);
            DependencyService.Register<ISystemResourcesProvider, RecursosTerminal>();
            DependencyService.RegisterSingleton<IDeserializer>(new PropiedadesEnArchivo(Path.Combine(CarpetaDatos, "propiedades.json")));
        }
    }

    sealed class ServiciosTerminal : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => HiloPrincipal.Actual != null && !HiloPrincipal.Actual.EsEsteHilo;

        /// <summary>
        /// Always Light, whatever the system's theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => "Terminal";

        public void BeginInvokeOnMainThread(Action action)
        {
            var hilo = HiloPrincipal.Actual;
            if (hilo == null)
            {
                // With no main thread set up, the action runs at once on the calling thread
                // instead of being queued.
                action();
            }
            else
            {
                hilo.Post(_ => action(), null);
            }
        }

        public Ticker CreateTicker() => new TickerSinAnimaciones();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // Fixed sizes; the element type and useOldSizes are ignored.
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Header:
                case NamedSize.Subtitle:
                    return 19;
                case NamedSize.Title:
                    return 28;
                default:
                    return 14;
            }
        }

        /// <summary>
        /// Every named colour gives Color.Default.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var respuesta = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            respuesta.EnsureSuccessStatusCode();
            return await respuesta.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AlmacenEnCarpeta(Path.Combine(Forms.CarpetaDatos, "almacen"));

        public void OpenUriAction(Uri uri) => Pantalla.Avisar("Abriendo " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var hilo = HiloPrincipal.Actual;
            Timer timer = null;
            timer = new Timer(_ =>
            {
                // If no main thread existed when StartTimer was called, the callback never runs
                // and the timer stops at its first tick.
                if (hilo == null || hilo.Detenido)
                {
                    timer.Dispose();
                    return;
                }
                hilo.Post(estado =>
                {
                    if (!callback())
                    {
                        timer.Dispose();
                    }
                }, null);
            }, null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(interval, interval);
        }

        public void QuitApplication() => Pantalla.PedirSalida();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Nothing is measured: every native view asks for 100 by 20, cut down to the
            // constraints.
            return new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 20)));
        }
    }

    /// <summary>Reports animations as turned off by the system, so every animation jumps to its end.</summary>
    sealed class TickerSinAnimaciones : Ticker
    {
        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
        }

        protected override void DisableTimer()
        {
        }
    }

    sealed class InfoTerminal : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    sealed class RecursosTerminal : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty, so none of the Device.Styles entries a platform head would provide are here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Keeps Application.Properties in a JSON file, each value with its type.</summary>
    sealed class PropiedadesEnArchivo : IDeserializer
    {
        readonly string _archivo;

        public PropiedadesEnArchivo(string archivo)
        {
            _archivo = archivo;
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> propiedades = new Dictionary<string, object>();
            if (File.Exists(_archivo))
            {
                var guardadas = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(_archivo));
                foreach (var par in guardadas)
                {
                    propiedades[par.Key] = Leer(par.Value[0], par.Value[1]);
                }
            }
            return Task.FromResult(propiedades);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var guardadas = new Dictionary<string, string[]>();
            foreach (var par in properties)
            {
                if (par.Value != null)
                {
                    guardadas[par.Key] = Escribir(par.Value);
                }
            }
            lock (this)
            {
                var temporal = _archivo + ".tmp";
                File.WriteAllText(temporal, JsonSerializer.Serialize(guardadas, new JsonSerializerOptions { WriteIndented = true }));
                File.Move(temporal, _archivo, true);
            }
            return Task.CompletedTask;
        }

        static string[] Escribir(object valor)
        {
            if (valor is DateTime fecha)
            {
                return new[] { "System.DateTime", fecha.ToString("o", CultureInfo.InvariantCulture) };
            }
            // Only System types that are IConvertible keep their type; an app's own enum or any
            // other object is saved as its ToString and comes back as a string, and null values
            // are dropped.
            if (valor is IConvertible && valor.GetType().Namespace == "System")
            {
                return new[] { valor.GetType().FullName, Convert.ToString(valor, CultureInfo.InvariantCulture) };
            }
            return new[] { "System.String", valor.ToString() };
        }

        static object Leer(string tipo, string texto)
        {
            if (tipo == "System.DateTime")
            {
                return DateTime.Parse(texto, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            return Convert.ChangeType(texto, Type.GetType(tipo) ?? typeof(string), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The application's isolated store: a folder inside the app data folder.</summary>
    sealed class AlmacenEnCarpeta : IIsolatedStorageFile
    {
        readonly string _raiz;

        public AlmacenEnCarpeta(string raiz)
        {
            _raiz = raiz;
            Directory.CreateDirectory(raiz);
        }

        string Ruta(string path) => Path.Combine(_raiz, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Ruta(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Ruta(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Ruta(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Ruta(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Ruta(path), mode, access, share));
        }
    }
}
