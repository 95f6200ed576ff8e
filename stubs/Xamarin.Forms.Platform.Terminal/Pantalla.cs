// Stands in for the phone's Xamarin.Forms platform and screen: starts the app on its main
// thread, shows the page shown as text, takes commands, answers alerts, and pops modal pages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Terminal
{
    /// <summary>
    /// The phone's screen in a terminal or a test: <see cref="Iniciar"/> starts the app (after
    /// <see cref="Forms.Init"/>), <see cref="Enviar"/> runs one command and returns what the
    /// screen shows next, <see cref="Ejecutar(TextReader, TextWriter)"/> is the interactive loop.
    /// </summary>
    public sealed class Pantalla : IDisposable
    {
        /// <summary>The commands, shown by "?".</summary>
        public const string Ayuda =
            "Órdenes (N = número de línea en pantalla):\n" +
            "  N                   toca el elemento N\n" +
            "  N texto             escribe en un campo, elige en un selector o lista, o pone una fecha\n" +
            "  tocar N             toca botón, barra, interruptor, casilla, opción, búsqueda o fila (tap)\n" +
            "  escribir N texto    escribe en un campo, editor o búsqueda; sin texto lo borra (type)\n" +
            "  elegir N opción     elige en un selector (número u opción) o la fila de una lista que contenga el texto (pick)\n" +
            "  fecha N aaaa-mm-dd  pone la fecha de un selector de fecha (date)\n" +
            "  refrescar N         tira hacia abajo para actualizar la lista N (refresh)\n" +
            "  pellizcar N e [x y] pellizca N (o lo que la contiene) con escala e en x,y de 0 a 1; sin x,y en el centro (pinch)\n" +
            "  atras               botón atrás del teléfono (back)\n" +
            "  si | no             responde la alerta pendiente; también vale el texto de la opción (yes/no)\n" +
            "  reanudar            la app pasa a segundo plano y vuelve (resume)\n" +
            "  ver                 muestra otra vez la pantalla (show)\n" +
            "  salir               cierra la app, como el fin de la entrada (quit)\n" +
            "  ?                   esta ayuda (help)\n";

        static readonly string[] Verbos = { "", "tocar", "tap", "escribir", "type", "elegir", "pick", "fecha", "date", "refrescar", "refresh", "pellizcar", "pinch" };

        static Pantalla _actual;

        readonly HiloPrincipal _hilo;
        readonly NavegacionModal _modales = new NavegacionModal();
        readonly object _cerrojo = new object();
        readonly List<string> _avisos = new List<string>();
        readonly List<Exception> _errores = new List<Exception>();
        readonly List<AlertArguments> _alertas = new List<AlertArguments>();
        readonly ConditionalWeakTable<Cell, object> _celdasVistas = new ConditionalWeakTable<Cell, object>();
        List<Linea> _lineas = new List<Linea>();
        int _avisosMostrados;
        Page _mostrada;
        Page _paginaPrincipal;
        volatile bool _salirPedido;
        volatile bool _cerrada;

        Pantalla()
        {
            _actual = this;
            _hilo = new HiloPrincipal(RegistrarError, Revisar);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (pagina, alerta) => AlAlertar(alerta));
            MessagingCenter.Subscribe<object, string>(this, "Pantalla", (emisor, texto) => AgregarAviso(texto));
        }

        /// <summary>How long a command may keep the app busy before the screen shows anyway.</summary>
        public TimeSpan TiempoMaximo { get; set; } = TimeSpan.FromSeconds(60);

        /// <summary>The screen now: the page shown as numbered lines, and the alert waiting, if any.</summary>
        public string Texto => _cerrada ? "(la app se cerró)" + Environment.NewLine : _hilo.Invocar(Dibujar, TiempoMaximo);

        /// <summary>Every notice so far (one-button alerts, "Abriendo ...", toasts, errors...).</summary>
        public IReadOnlyList<string> Avisos
        {
            get
            {
                lock (_cerrojo)
                {
                    return _avisos.ToArray();
                }
            }
        }

        /// <summary>Exceptions that escaped the app's handlers or background work.</summary>
        public IReadOnlyList<Exception> Errores
        {
            get
            {
                lock (_cerrojo)
                {
                    return _errores.ToArray();
                }
            }
        }

        /// <summary>The two-button alert waiting for "si" or "no", as "[Title] Message (Accept / Cancel)", or null.</summary>
        public string AlertaPendiente
        {
            get
            {
                lock (_cerrojo)
                {
                    var alerta = _alertas.FirstOrDefault();
                    return alerta == null ? null : "[" + alerta.Title + "] " + alerta.Message + " (" + alerta.Accept + " / " + alerta.Cancel + ")";
                }
            }
        }

        /// <summary>True once the app has quit.</summary>
        public bool Cerrada => _cerrada;

        bool HayAlerta
        {
            get
            {
                lock (_cerrojo)
                {
                    return _alertas.Count > 0;
                }
            }
        }

        /// <summary>Starts the app on a new main thread (Forms.Init first) and waits until it is idle.</summary>
        public static Pantalla Iniciar(Func<Application> crearApp)
        {
            if (Forms.CarpetaDatos == null)
            {
                throw new InvalidOperationException("Llame antes a Forms.Init(carpeta).");
            }
            // An app still running (a test that did not quit) quits first.
            _actual?.Salir();
            var pantalla = new Pantalla();
            pantalla._hilo.Post(_ => pantalla.Arrancar(crearApp), null);
            pantalla.Esperar();
            _ = pantalla.Texto;
            return pantalla;
        }

        /// <summary>Starts the app and runs the interactive loop until "salir" or the end of the input.</summary>
        public static void Ejecutar(Func<Application> crearApp, TextReader entrada, TextWriter salida)
        {
            using (var pantalla = Iniciar(crearApp))
            {
                pantalla.Ejecutar(entrada, salida);
            }
        }

        /// <summary>Runs one command, waits until the app is idle or waits on an alert, and returns the new notices and screen.</summary>
        public string Enviar(string comando)
        {
            if (_cerrada)
            {
                throw new InvalidOperationException("La app ya se cerró.");
            }
            _hilo.Post(_ => Ordenar((comando ?? "").Trim()), null);
            Esperar();
            if (_salirPedido)
            {
                Salir();
                return NuevosAvisos() + "(la app se cerró)" + Environment.NewLine;
            }
            return _hilo.Invocar(() => NuevosAvisos() + Dibujar(), TiempoMaximo);
        }

        /// <summary>Waits until the app is idle (or waits on an alert); false if it was still busy after <see cref="TiempoMaximo"/>.</summary>
        public bool Esperar()
        {
            if (_hilo.EsperarInactivo(TiempoMaximo, () => HayAlerta))
            {
                return true;
            }
            AgregarAviso("La app sigue ocupada después de " + TiempoMaximo.TotalSeconds + " s.");
            return false;
        }

        /// <summary>The interactive loop: prints the screen, reads a command per line, prints the result.</summary>
        public void Ejecutar(TextReader entrada, TextWriter salida)
        {
            bool eco = entrada != Console.In || Console.IsInputRedirected;
            salida.Write(_hilo.Invocar(() => NuevosAvisos() + Dibujar(), TiempoMaximo));
            salida.WriteLine("(? = ayuda)");
            while (!_cerrada)
            {
                salida.Write("> ");
                salida.Flush();
                var orden = entrada.ReadLine();
                if (orden == null)
                {
                    salida.WriteLine();
                    Salir();
                    salida.Write(NuevosAvisos());
                    salida.WriteLine("(fin de la entrada: la app se cerró)");
                    break;
                }
                if (eco)
                {
                    salida.WriteLine(orden);
                }
                salida.Write(Enviar(orden));
            }
            salida.Flush();
        }

        /// <summary>Quits: the app sleeps, its properties are saved, the main thread stops and a later start can follow.</summary>
        public void Salir()
        {
            if (_cerrada)
            {
                return;
            }
            if (_hilo.EsEsteHilo)
            {
                _salirPedido = true;
                return;
            }
            var app = Application.Current;
            try
            {
                var guardado = _hilo.Invocar(() =>
                {
                    app?.SendSleep();
                    return app?.SavePropertiesAsync() ?? Task.CompletedTask;
                }, TiempoMaximo);
                guardado.Wait(TiempoMaximo);
            }
            catch (Exception e)
            {
                RegistrarError(e);
            }
            finally
            {
                _cerrada = true;
                _hilo.Detener();
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<object, string>(this, "Pantalla");
                if (Application.Current == app)
                {
                    Application.Current = null;
                }
                _actual = null;
            }
        }

        public void Dispose() => Salir();

        /// <summary>Shows a notice on the screen of the app running now (other stand-ins send MessagingCenter "Pantalla").</summary>
        internal static void Avisar(string texto) => _actual?.AgregarAviso(texto);

        internal static void PedirSalida()
        {
            if (_actual != null)
            {
                _actual._salirPedido = true;
            }
        }

        void AgregarAviso(string texto)
        {
            lock (_cerrojo)
            {
                _avisos.Add(texto);
            }
        }

        void RegistrarError(Exception e)
        {
            if (e is AggregateException grupo && grupo.InnerExceptions.Count == 1)
            {
                e = grupo.InnerException;
            }
            lock (_cerrojo)
            {
                _errores.Add(e);
            }
            AgregarAviso("Error: " + e.GetType().Name + ": " + e.Message);
        }

        string NuevosAvisos()
        {
            lock (_cerrojo)
            {
                var nuevos = _avisos.Skip(_avisosMostrados).Select(a => "» " + a + Environment.NewLine);
                _avisosMostrados = _avisos.Count;
                return string.Concat(nuevos);
            }
        }

        void Arrancar(Func<Application> crearApp)
        {
            var app = crearApp();
            Application.Current = app;
            app.NavigationProxy.Inner = _modales;
            app.SendStart();
        }

        void AlAlertar(AlertArguments alerta)
        {
            if (alerta.Accept == null)
            {
                // A one-button alert is shown and dismissed with its only (cancel) button.
                AgregarAviso("[" + alerta.Title + "] " + alerta.Message);
                // The alert's task is completed on the next turn of the main thread, without
                // waiting for anyone to answer it, whereas on a phone DisplayAlert keeps waiting
                // until the user taps the button.
                Device.BeginInvokeOnMainThread(() => alerta.SetResult(false));
            }
            else
            {
                lock (_cerrojo)
                {
                    _alertas.Add(alerta);
                }
            }
        }

        void Responder(bool acepta)
        {
            AlertArguments alerta;
            lock (_cerrojo)
            {
                alerta = _alertas[0];
                _alertas.RemoveAt(0);
            }
            AgregarAviso("[" + alerta.Title + "] " + alerta.Message + " → " + (acepta ? alerta.Accept : alerta.Cancel));
            alerta.SetResult(acepta);
        }

        /// <summary>The page shown: the top modal page, else the current page of MainPage's NavigationPage, else MainPage.</summary>
        Page PaginaMostrada()
        {
            var pagina = _modales.ModalStack.LastOrDefault() ?? Application.Current?.MainPage;
            while (pagina is NavigationPage navegacion && navegacion.CurrentPage != null)
            {
                pagina = navegacion.CurrentPage;
            }
            return pagina;
        }

        /// <summary>After the main thread's queue empties: enables new pages, sends appearing/disappearing, cell appearing.</summary>
        void Revisar()
        {
            var app = Application.Current;
            if (app == null || _cerrada)
            {
                return;
            }
            for (int vuelta = 0; vuelta < 10; vuelta++)
            {
                if (app.MainPage != _paginaPrincipal)
                {
                    // A new MainPage drops the modal pages, as on the phone.
                    _paginaPrincipal = app.MainPage;
                    _modales.Vaciar();
                }
                Habilitar(app.MainPage);
                foreach (var modal in _modales.ModalStack)
                {
                    Habilitar(modal);
                }
                var nueva = PaginaMostrada();
                if (nueva == _mostrada)
                {
                    break;
                }
                var vieja = _mostrada;
                _mostrada = nueva;
                vieja?.SendDisappearing();
                nueva?.SendAppearing();
            }
            if (_mostrada == null)
            {
                return;
            }
            foreach (var linea in Dibujo.Lineas(_mostrada, false).Where(l => l.Celda != null))
            {
                if (!_celdasVistas.TryGetValue(linea.Celda, out _))
                {
                    _celdasVistas.Add(linea.Celda, null);
                    linea.Celda.SendAppearing();
                    ((IListViewController)linea.Lista).SendCellAppearing(linea.Celda);
                }
            }
        }

        static void Habilitar(Page pagina)
        {
            if (pagina == null)
            {
                return;
            }
            if (!pagina.IsPlatformEnabled)
            {
                pagina.IsPlatformEnabled = true;
            }
            foreach (var hija in ((IElementController)pagina).LogicalChildren.OfType<Page>())
            {
                Habilitar(hija);
            }
        }

        string Dibujar()
        {
            if (Application.Current == null)
            {
                _lineas = new List<Linea>();
                return "(no hay app)" + Environment.NewLine;
            }
            var pagina = PaginaMostrada();
            _lineas = Dibujo.Lineas(pagina, _modales.ModalStack.Count > 0);
            var texto = pagina == null ? "(no hay página)" + Environment.NewLine : Dibujo.Texto(_lineas);
            lock (_cerrojo)
            {
                var alerta = _alertas.FirstOrDefault();
                if (alerta != null)
                {
                    texto += "*** Alerta: [" + alerta.Title + "] " + alerta.Message + " ***" + Environment.NewLine
                        + "    si: " + alerta.Accept + "    no: " + alerta.Cancel + Environment.NewLine;
                }
            }
            return texto;
        }

        /// <summary>Runs one command on the main thread.</summary>
        void Ordenar(string comando)
        {
            int espacio = comando.IndexOf(' ');
            string palabra = (espacio < 0 ? comando : comando.Substring(0, espacio)).ToLowerInvariant();
            string resto = espacio < 0 ? "" : comando.Substring(espacio + 1).Trim();
            if (HayAlerta && Contestar(comando, palabra))
            {
                return;
            }
            switch (palabra)
            {
                case "":
                case "ver":
                case "show":
                    return;
                case "?":
                case "ayuda":
                case "help":
                    AgregarAviso(Ayuda);
                    return;
                case "salir":
                case "quit":
                case "exit":
                    _salirPedido = true;
                    return;
            }
            if (HayAlerta)
            {
                AgregarAviso("Hay una alerta esperando respuesta: si / no.");
                return;
            }
            switch (palabra)
            {
                case "atras":
                case "atrás":
                case "back":
                    Atras();
                    return;
                case "reanudar":
                case "resume":
                    Application.Current?.SendSleep();
                    Application.Current?.SendResume();
                    AgregarAviso("La app pasó a segundo plano y volvió.");
                    return;
            }
            // "N texto" or "verbo N texto".
            bool soloNumero = int.TryParse(palabra, out _);
            string verbo = soloNumero ? "" : palabra;
            string argumentos = soloNumero ? comando : resto;
            int corte = argumentos.IndexOf(' ');
            string numero = corte < 0 ? argumentos : argumentos.Substring(0, corte);
            string texto = corte < 0 ? "" : argumentos.Substring(corte + 1);
            if (Array.IndexOf(Verbos, verbo) < 0)
            {
                AgregarAviso("Orden desconocida: " + comando + "\n" + Ayuda);
                return;
            }
            var linea = int.TryParse(numero, out int n) ? _lineas.FirstOrDefault(l => l.Numero == n) : null;
            if (linea == null)
            {
                AgregarAviso("No hay línea \"" + numero + "\" en pantalla.");
                return;
            }
            if (linea.Objeto is VisualElement visual && !visual.IsEnabled || linea.Objeto is MenuItem menu && !menu.IsEnabled)
            {
                AgregarAviso("La línea " + n + " está desactivada.");
                return;
            }
            switch (verbo)
            {
                case "":
                    if (texto == "")
                    {
                        Tocar(linea);
                    }
                    else if (linea.Objeto is Picker || linea.Lista != null || linea.Objeto is ListView)
                    {
                        Elegir(linea, texto);
                    }
                    else if (linea.Objeto is DatePicker)
                    {
                        PonerFecha(linea, texto);
                    }
                    else
                    {
                        Escribir(linea, texto);
                    }
                    break;
                case "tocar":
                case "tap":
                    Tocar(linea);
                    break;
                case "escribir":
                case "type":
                    Escribir(linea, texto);
                    break;
                case "elegir":
                case "pick":
                    Elegir(linea, texto);
                    break;
                case "fecha":
                case "date":
                    PonerFecha(linea, texto);
                    break;
                case "pellizcar":
                case "pinch":
                    Pellizcar(linea, texto);
                    break;
                default:
                    Refrescar(linea);
                    break;
            }
        }

        bool Contestar(string comando, string palabra)
        {
            AlertArguments alerta;
            lock (_cerrojo)
            {
                alerta = _alertas[0];
            }
            if (string.Equals(comando, alerta.Accept, StringComparison.OrdinalIgnoreCase) || palabra == "si" || palabra == "sí" || palabra == "yes")
            {
                Responder(true);
                return true;
            }
            if (string.Equals(comando, alerta.Cancel, StringComparison.OrdinalIgnoreCase) || palabra == "no" || palabra == "atras" || palabra == "atrás" || palabra == "back")
            {
                Responder(false);
                return true;
            }
            return false;
        }

        void Tocar(Linea linea)
        {
            switch (linea.Objeto)
            {
                case Cell celda when linea.Lista != null:
                    ((IListViewController)linea.Lista).NotifyRowTapped(linea.Fila, celda);
                    break;
                case ToolbarItem barra:
                    ((IMenuItemController)barra).Activate();
                    break;
                case IButtonController boton:
                    boton.SendClicked();
                    break;
                case Switch interruptor:
                    interruptor.IsToggled = !interruptor.IsToggled;
                    break;
                case CheckBox casilla:
                    casilla.IsChecked = !casilla.IsChecked;
                    break;
                case RadioButton opcion:
                    opcion.IsChecked = true;
                    break;
                case SearchBar busqueda:
                    ((ISearchBarController)busqueda).OnSearchButtonPressed();
                    break;
                case View vista when vista.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (var gesto in vista.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        gesto.SendTapped(vista);
                    }
                    break;
                default:
                    AgregarAviso("La línea " + linea.Numero + " no se toca: " + linea.Texto);
                    break;
            }
        }

        /// <summary>
        /// Two fingers spread (scale over 1) or close on the view of the line, or the nearest one
        /// holding it that takes a pinch, at x,y (0 to 1 across it). The page is laid out on the
        /// screen's size first, as a phone does when it shows it.
        /// </summary>
        void Pellizcar(Linea linea, string texto)
        {
            var partes = texto.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : double.NaN).ToArray();
            var elemento = linea.Objeto as Element;
            while (elemento != null && !(elemento is View v && v.GestureRecognizers.OfType<PinchGestureRecognizer>().Any()))
            {
                elemento = elemento.Parent;
            }
            var vista = (View)elemento;
            if (vista == null || (partes.Length != 1 && partes.Length != 3) || partes.Any(double.IsNaN) || partes[0] <= 0)
            {
                AgregarAviso(vista == null ? "La línea " + linea.Numero + " no se pellizca: " + linea.Texto : "Pellizco: pellizcar N escala [x y]");
                return;
            }
            var pagina = PaginaMostrada();
            Desplegar(pagina);
            pagina.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            var punto = partes.Length == 3 ? new Point(partes[1], partes[2]) : new Point(0.5, 0.5);
            foreach (IPinchGestureController gesto in vista.GestureRecognizers.OfType<PinchGestureRecognizer>().ToList())
            {
                gesto.SendPinchStarted(vista, punto);
                gesto.SendPinch(vista, partes[0], punto);
                gesto.SendPinchEnded(vista);
            }
        }

        /// <summary>Marks every element as drawn by the platform, which Xamarin.Forms waits for before it lays them out.</summary>
        static void Desplegar(Element elemento)
        {
            if (elemento is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }
            foreach (var hijo in ((IElementController)elemento).LogicalChildren)
            {
                Desplegar(hijo);
            }
        }

        void Escribir(Linea linea, string texto)
        {
            if (!(linea.Objeto is InputView campo))
            {
                AgregarAviso("En la línea " + linea.Numero + " no se escribe: " + linea.Texto);
            }
            else if (campo.IsReadOnly)
            {
                AgregarAviso("La línea " + linea.Numero + " es de solo lectura.");
            }
            else
            {
                campo.Text = texto.Length > campo.MaxLength ? texto.Substring(0, campo.MaxLength) : texto;
            }
        }

        void Elegir(Linea linea, string texto)
        {
            if (linea.Objeto is Picker selector)
            {
                int indice = int.TryParse(texto, out int n) && n >= 1 && n <= selector.Items.Count ? n - 1 : Buscar(selector.Items, texto);
                if (indice < 0)
                {
                    AgregarAviso("No hay la opción \"" + texto + "\" en la línea " + linea.Numero + ".");
                }
                else
                {
                    selector.SelectedIndex = indice;
                }
                return;
            }
            var lista = linea.Objeto as ListView ?? linea.Lista;
            if (lista == null)
            {
                AgregarAviso("En la línea " + linea.Numero + " no se elige: " + linea.Texto);
                return;
            }
            // A row is picked by its number in the list or by text that it shows.
            var filas = _lineas.Where(l => l.Lista == lista && l.Celda != null).ToList();
            var textos = filas.Select(fila => string.Join(" ", _lineas.SkipWhile(l => l != fila).TakeWhile(l => l == fila || l.Sangria > fila.Sangria).Select(l => l.Texto))).ToList();
            int elegida = int.TryParse(texto, out int numeroFila) && numeroFila >= 1 && numeroFila <= filas.Count ? numeroFila - 1 : Buscar(textos, texto);
            if (elegida < 0)
            {
                AgregarAviso("Ninguna fila de la lista muestra \"" + texto + "\".");
            }
            else
            {
                Tocar(filas[elegida]);
            }
        }

        static int Buscar(IList<string> opciones, string texto)
        {
            int indice = opciones.ToList().FindIndex(o => string.Equals(o, texto, StringComparison.OrdinalIgnoreCase));
            return indice >= 0 ? indice : opciones.ToList().FindIndex(o => o != null && o.IndexOf(texto, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        void PonerFecha(Linea linea, string texto)
        {
            var formatos = new[] { "yyyy-MM-dd", "dd/MM/yyyy", "d/M/yyyy" };
            if (!(linea.Objeto is DatePicker selector))
            {
                AgregarAviso("La línea " + linea.Numero + " no es una fecha: " + linea.Texto);
            }
            else if (!DateTime.TryParseExact(texto, formatos, CultureInfo.InvariantCulture, DateTimeStyles.None, out var fecha))
            {
                AgregarAviso("Fecha no válida: \"" + texto + "\" (use aaaa-mm-dd).");
            }
            else
            {
                selector.Date = fecha;
            }
        }

        void Refrescar(Linea linea)
        {
            var lista = linea.Objeto as ListView ?? linea.Lista;
            if (lista == null || !lista.IsPullToRefreshEnabled || !((IListViewController)lista).RefreshAllowed)
            {
                AgregarAviso("La línea " + linea.Numero + " no es una lista que se pueda refrescar.");
            }
            else
            {
                ((IListViewController)lista).SendRefreshing();
            }
        }

        void Atras()
        {
            var app = Application.Current;
            var modal = _modales.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    app.NavigationProxy.PopModalAsync(false);
                }
            }
            else if (app?.MainPage == null || !app.MainPage.SendBackButtonPressed())
            {
                AgregarAviso("No hay página anterior (en el teléfono, atrás saldría de la app; use salir).");
            }
        }
    }

    /// <summary>The platform's side of navigation: the stack of modal pages, shown on top.</summary>
    sealed class NavegacionModal : INavigation
    {
        readonly List<Page> _pila = new List<Page>();

        public IReadOnlyList<Page> ModalStack => _pila.ToArray();

        public IReadOnlyList<Page> NavigationStack => Array.Empty<Page>();

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        /// <summary>
        /// The animated flag is ignored here and the task returned is already complete, whereas on
        /// a phone the page slides in when animated is true and the task ends after the transition;
        /// the page's appearing events come later, when Revisar finds the modal at the top of the
        /// stack.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            _pila.Add(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        /// <summary>
        /// The animated flag is ignored and the page removed comes back in an already completed
        /// task, unlike a phone, which animates the pop when asked; popping an empty stack here
        /// gives null.
        /// </summary>
        public Task<Page> PopModalAsync(bool animated)
        {
            if (_pila.Count == 0)
            {
                return Task.FromResult<Page>(null);
            }
            var pagina = _pila[_pila.Count - 1];
            _pila.RemoveAt(_pila.Count - 1);
            return Task.FromResult(pagina);
        }

        public void Vaciar()
        {
            foreach (var pagina in _pila)
            {
                pagina.Parent = null;
            }
            _pila.Clear();
        }

        public void InsertPageBefore(Page page, Page before) => throw SinNavigationPage();

        public Task<Page> PopAsync() => throw SinNavigationPage();

        public Task<Page> PopAsync(bool animated) => throw SinNavigationPage();

        public Task PopToRootAsync() => throw SinNavigationPage();

        public Task PopToRootAsync(bool animated) => throw SinNavigationPage();

        public Task PushAsync(Page page) => throw SinNavigationPage();

        public Task PushAsync(Page page, bool animated) => throw SinNavigationPage();

        public void RemovePage(Page page) => throw SinNavigationPage();

        static Exception SinNavigationPage() => new InvalidOperationException("PushAsync y PopAsync necesitan una NavigationPage, como en el teléfono.");
    }
}
