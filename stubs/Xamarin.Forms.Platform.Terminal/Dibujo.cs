// Stands in for the phone's Xamarin.Forms platform and screen: draws the page shown as numbered
// text lines, one per visible element, and keeps what each number stands for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Xamarin.Forms.Platform.Terminal
{
    /// <summary>One line of the screen: a numbered element, a list row, or a page heading.</summary>
    sealed class Linea
    {
        public int Numero;
        public int Sangria;
        public string Texto;
        public object Objeto;
        public ListView Lista;
        public int Fila = -1;
        public Cell Celda;
    }

    static class Dibujo
    {
        /// <summary>The lines of a page (every child of a CarouselPage in turn), numbered from 1.</summary>
        public static List<Linea> Lineas(Page pagina, bool modal)
        {
            var lineas = new List<Linea>();
            if (pagina != null)
            {
                Pagina(pagina, modal ? " (modal)" : "", lineas);
            }
            int n = 0;
            foreach (var linea in lineas.Where(l => l.Objeto != null))
            {
                linea.Numero = ++n;
            }
            return lineas;
        }

        public static string Texto(List<Linea> lineas)
        {
            var texto = new StringBuilder();
            foreach (var linea in lineas)
            {
                string numero = linea.Numero > 0 ? linea.Numero.ToString().PadLeft(3) + "  " : "";
                string sangria = new string(' ', 2 * linea.Sangria);
                // Text of several lines goes on under its first line, unnumbered.
                string resto = Environment.NewLine + new string(' ', numero.Length) + sangria + "  ";
                texto.Append(numero).Append(sangria).AppendLine(linea.Texto?.Replace("\r\n", "\n").Replace("\n", resto));
            }
            return texto.ToString();
        }

        static void Pagina(Page pagina, string nota, List<Linea> lineas)
        {
            string titulo = string.IsNullOrEmpty(pagina.Title) ? "" : ": " + pagina.Title;
            lineas.Add(new Linea { Texto = "== " + pagina.GetType().Name + titulo + nota + " ==" });
            var barras = pagina.ToolbarItems.ToList();
            if (pagina.Parent is NavigationPage navegacion)
            {
                barras.AddRange(navegacion.ToolbarItems);
            }
            foreach (var barra in barras)
            {
                lineas.Add(new Linea { Texto = "Barra: " + (string.IsNullOrEmpty(barra.Text) ? Archivo(barra.IconImageSource) : barra.Text), Objeto = barra });
            }
            if (pagina is ContentPage contenido)
            {
                Vista(contenido.Content, 0, lineas);
            }
            else
            {
                // Every child page is drawn in turn, so a TabbedPage or CarouselPage shows all its
                // pages at once rather than only the current one as a phone does.
                foreach (var hija in ((IElementController)pagina).LogicalChildren.OfType<Page>())
                {
                    Pagina(hija, "", lineas);
                }
            }
        }

        static void Vista(Element elemento, int sangria, List<Linea> lineas)
        {
            if (elemento == null || elemento is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            string texto = Describir(elemento);
            if (texto != null)
            {
                if (elemento is VisualElement v && !v.IsEnabled)
                {
                    texto += " (desactivado)";
                }
                lineas.Add(new Linea { Texto = texto, Sangria = sangria, Objeto = elemento });
            }
            if (elemento is ListView lista)
            {
                Filas(lista, sangria, lineas);
            }
            else if (elemento is Layout && !(elemento is RadioButton))
            {
                foreach (var hijo in ((IElementController)elemento).LogicalChildren)
                {
                    Vista(hijo, sangria, lineas);
                }
            }
        }

        static void Filas(ListView lista, int sangria, List<Linea> lineas)
        {
            var controlador = (IListViewController)lista;
            Vista(controlador.HeaderElement, sangria + 1, lineas);
            var celdas = ((ITemplatedItemsView<Cell>)lista).TemplatedItems;
            for (int i = 0; i < celdas.Count; i++)
            {
                var celda = celdas[i];
                string texto = "Fila " + (i + 1);
                if (celda is TextCell celdaTexto)
                {
                    texto += ": " + celdaTexto.Text + (string.IsNullOrEmpty(celdaTexto.Detail) ? "" : " · " + celdaTexto.Detail);
                }
                if (lista.SelectedItem != null && Equals(lista.SelectedItem, celda.BindingContext))
                {
                    texto += " (seleccionada)";
                }
                lineas.Add(new Linea { Texto = texto, Sangria = sangria + 1, Objeto = celda, Lista = lista, Fila = i, Celda = celda });
                if (celda is ViewCell celdaVista)
                {
                    Vista(celdaVista.View, sangria + 2, lineas);
                }
            }
            Vista(controlador.FooterElement, sangria + 1, lineas);
        }

        static string Describir(Element elemento)
        {
            switch (elemento)
            {
                case Label x:
                    return "Texto: " + (x.FormattedText?.ToString() ?? x.Text);
                case Entry x:
                    // A non-empty password shows as four stars whatever its length, where a phone
                    // shows one dot per character.
                    return "Campo [" + x.Placeholder + "]: " + (x.IsPassword && !string.IsNullOrEmpty(x.Text) ? "****" : x.Text) + (x.IsReadOnly ? " (solo lectura)" : "");
                case Editor x:
                    return "Editor [" + x.Placeholder + "]: " + x.Text + (x.IsReadOnly ? " (solo lectura)" : "");
                case SearchBar x:
                    return "Búsqueda [" + x.Placeholder + "]: " + x.Text;
                case Button x:
                    return "Botón: " + (string.IsNullOrEmpty(x.Text) ? Archivo(x.ImageSource) : x.Text);
                case ImageButton x:
                    return "Botón: " + Archivo(x.Source);
                case Switch x:
                    return "Interruptor: " + (x.IsToggled ? "encendido" : "apagado");
                case CheckBox x:
                    return "Casilla: " + (x.IsChecked ? "[x]" : "[ ]");
                case RadioButton x:
                    return "Opción: " + (x.IsChecked ? "(•) " : "( ) ") + x.Content;
                case Picker x:
                    // All options are listed inline, where a phone shows only the chosen one until
                    // the picker is opened.
                    string elegido = x.SelectedIndex >= 0 && x.SelectedIndex < x.Items.Count ? x.Items[x.SelectedIndex] : "(ninguno)";
                    var opciones = x.Items.Select((item, i) => (i + 1) + ") " + item);
                    return "Selector [" + x.Title + "]: " + elegido + " — opciones: " + string.Join("; ", opciones);
                case DatePicker x:
                    // The DatePicker's Format property is ignored; the date is always shown as
                    // yyyy-MM-dd.
                    return "Fecha: " + x.Date.ToString("yyyy-MM-dd");
                case TimePicker x:
                    // The TimePicker's Format is ignored too; times show as 24-hour hh:mm.
                    return "Hora: " + x.Time.ToString(@"hh\:mm");
                case ActivityIndicator x:
                    return x.IsRunning ? "Cargando..." : null;
                case Image x:
                    return "Imagen: " + Archivo(x.Source) + (x.Scale == 1 ? "" : string.Format(CultureInfo.InvariantCulture, " (x{0:0.##}, movida {1:0.#},{2:0.#})", x.Scale, x.TranslationX, x.TranslationY));
                case ListView x:
                    var filas = ((ITemplatedItemsView<Cell>)x).TemplatedItems.Count;
                    return "Lista: " + filas + (filas == 1 ? " fila" : " filas") + (x.IsRefreshing ? " (actualizando)" : "");
                case BoxView _:
                    // BoxView gets no line, so a box used for colour or spacing leaves no trace on
                    // the terminal.
                    return null;
                case Layout x:
                    return PropioToString(x) ? x.ToString() : null;
                case View x:
                    return x.ToString();
                default:
                    return null;
            }
        }

        /// <summary>True when a type outside Xamarin.Forms (a stand-in) gives its own ToString.</summary>
        static bool PropioToString(object objeto)
        {
            var metodo = objeto.GetType().GetMethod("ToString", Type.EmptyTypes);
            return metodo.DeclaringType.Assembly != typeof(object).Assembly && metodo.DeclaringType.Assembly != typeof(View).Assembly;
        }

        public static string Archivo(ImageSource fuente)
        {
            switch (fuente)
            {
                case null:
                    return "(sin imagen)";
                case FileImageSource archivo:
                    return archivo.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                default:
                    return PropioToString(fuente) ? fuente.ToString() : "(imagen)";
            }
        }
    }
}
