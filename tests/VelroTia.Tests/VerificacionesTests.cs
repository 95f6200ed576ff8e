/*
 * Tests the verification flow: the list with its search and sync, the detail page with its photos
 * and call, and filling in and saving a verification. The helpers build on each other. AbrirLista
 * logs the collector in and opens the list, AbrirDetalle also syncs and opens one applicant, and
 * Grabar touches save and answers the confirmation. Checks read the notices, the local database,
 * the downloaded image files and the server's log, while VELROTIA_GPS, VELROTIA_CAMARA and
 * VELROTIA_RED control location, photos and network.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xunit;

namespace VelroTia.Tests
{
    /// <summary>
    /// The verifications list, a verification's detail page, and doing it.
    /// </summary>
    public class VerificacionesTests : Prueba
    {
        const string Ortiz = "ORTIZ NARANJO SOFIA ISABEL";

        /// <summary>
        /// Downloaded photos are expected in the Images subfolder of the app data folder, which the
        /// base class clears before each test.
        /// </summary>
        static string Descargada(string nombre) => Path.Combine(FileSystem.AppDataDirectory, "Images", nombre);

        void AbrirLista()
        {
            Abrir();
            Entrar("jperez", "1234");
            Tocar("VERIFICACIONES");
        }

        /// <summary>Downloads the verifications with their photos and opens Ortiz's.</summary>
        void AbrirDetalle()
        {
            AbrirLista();
            Tocar("Sincronizar Verificaciones");
            Elegir("Lista", Ortiz);
        }

        void Grabar(string respuesta = "si")
        {
            Tocar("Grabar Verificacion");
            // The confirmation must be pending before the answer is sent, so the answer goes to it
            // and not to the page.
            Assert.Contains("Esta seguro que desea Grabar", Pantalla.AlertaPendiente);
            Enviar(respuesta);
        }

        [Fact]
        public void ListaBuscaSincronizaYAbreLasVerificaciones()
        {
            AbrirLista();
            var lista = Pantalla.Texto;
            // The regex ties the count to the element right after the "# Verif.:" header: an
            // element number, then "Texto: 2".
            Assert.Matches(@"# Verif\.:\n\s+\d+\s+Texto: 2\n", lista);
            Assert.Contains("Lista: 2 filas", lista);
            Assert.Contains(Ortiz, lista);
            Assert.Contains("PAZMIÑO RIVAS DIEGO ANDRES", lista);
            Assert.DoesNotContain("CHOEZ", lista);

            Escribir("Búsqueda", "pazmiño");
            // The search runs on touch. Clearing the text below brings both rows back without
            // touching search again.
            Tocar("Búsqueda");
            Assert.Contains("Lista: 1 fila", Pantalla.Texto);
            Assert.DoesNotContain(Ortiz, Pantalla.Texto);
            Escribir("Búsqueda", "");
            Assert.Contains("Lista: 2 filas", Pantalla.Texto);

            App.Database.EliminaBase().Wait();
            // After the database is wiped, a refresh shows 0 rows, so the list is read from the
            // database. The photo is still missing here, because photos arrive only with
            // "Sincronizar Verificaciones".
            Enviar("refrescar " + Numero("Lista"));
            Assert.Contains("Lista: 0 filas", Pantalla.Texto);
            Assert.False(File.Exists(Descargada("VER100_1798765432_1.jpg")));
            Tocar("Sincronizar Verificaciones");
            Assert.Equal("[Información] DATOS SINCRONIZADOS EXITOSAMENTE", Aviso);
            // The sync must leave the top page no longer busy.
            Assert.False(Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Last().IsBusy);
            Assert.Contains("Lista: 2 filas", Pantalla.Texto);
            Assert.True(File.Exists(Descargada("VER100_1798765432_1.jpg")));

            Elegir("Lista", Ortiz);
            Assert.Contains("== DatosVerificacionView", Pantalla.Texto);
            SinErrores();
        }

        [Fact]
        public void ConsultaLlamaYRealizaLaVerificacionConFoto()
        {
            AbrirDetalle();
            var detalle = Pantalla.Texto;
            // These are the values the detail page must show for the chosen applicant, as served
            // by the server.
            foreach (var dato in new[] { "Solicitante", "1798765432", "VER100", "0991239876", "Vivienda", "CDLA. CARCELEN", "Trabajo", "SUPERMAXI", "Conyuge", "MENDEZ ROJAS PABLO ANDRES" })
            {
                Assert.Contains(dato, detalle);
            }
            Assert.Contains("Lista: 2 filas", detalle);
            Assert.Contains("VER100_1798765432_2.jpg", detalle);
            Elegir("Lista", "VER100_1798765432_1.jpg");
            Assert.Contains("== Viewer (modal)", Pantalla.Texto);
            Assert.Contains("VER100_1798765432_1.jpg", Pantalla.Texto);
            Enviar("atras");

            Tocar("Llamar al Solicitante");
            Assert.Equal("Llamando a 0991239876", Aviso);

            Tocar("Realizar Verificacion");
            // The location field starts from VELROTIA_GPS. Changing the variable and touching
            // "Nueva Ubicacion" reads it again, which the new longitude -78.5 proves.
            Assert.Contains("Campo []: -0.180653", Pantalla.Texto);
            Environment.SetEnvironmentVariable("VELROTIA_GPS", "-0.2,-78.5");
            Tocar("Nueva Ubicacion");
            Assert.Contains("Campo []: -78.5", Pantalla.Texto);
            // Each take reads the image file named by VELROTIA_CAMARA and adds one row.
            Tocar("Foto");
            Assert.Contains("Lista: 1 fila", Pantalla.Texto);
            Elegir("Selector", "BUENO");
            Escribir("Editor", "Vive en la casa");
            Grabar();
            Assert.Equal("[Verificacion Grabada] Verificacion Grabada y sincronizada Exitosamente", Aviso);
            Assert.Contains("Menú de Opciones", Pantalla.Texto);
            // The server logs each image it receives, and the photo's name starts with the
            // applicant's id.
            Assert.Matches(@"Imagen 1798765432_\S+\.jpg recibida para 1798765432", Servidor.Registro);
            var hecha = Assert.Single(App.Database.VerifSincronizadas().Result);
            // The tuple checks several fields at once. "BUENO" is stored as rating 4, and the
            // longitude is -78.5 from Nueva Ubicacion, not the first reading.
            Assert.Equal(("1798765432", "1234", 4, "Vive en la casa", -78.5), (hecha.COD_PERSONA, hecha.COD_PERSONA_AGE, hecha.CALIFICACION, hecha.OBSERVACIONES, hecha.LONGITUD_VER));

            Tocar("VERIFICACIONES");
            Assert.Contains("Lista: 1 fila", Pantalla.Texto);
            // A finished verification leaves the list, so one row remains.
            Assert.DoesNotContain(Ortiz, Pantalla.Texto);
            SinErrores();
        }

        [Fact]
        public void ElFormularioExigeCalificacionObservacionYUbicacionYLimitaLasFotos()
        {
            AbrirDetalle();
            // Location is removed before the form opens, so no position is filled in and the third
            // check can fire.
            Environment.SetEnvironmentVariable("VELROTIA_GPS", null);
            Tocar("Realizar Verificacion");
            // Validation runs in order: rating, then remarks, then location. Each attempt supplies
            // one field and expects the next notice.
            Grabar();
            Assert.Contains("[Calificacion Vacía!!]", Aviso);
            Elegir("Selector", "MALO");
            Grabar();
            Assert.Contains("[Observacion Vacía!!]", Aviso);
            Escribir("Editor", "No vive ahi");
            Grabar();
            Assert.Contains("[Ubicacion Vacia!!]", Aviso);

            var camara = Environment.GetEnvironmentVariable("VELROTIA_CAMARA");
            // With no camera file, the photo button reports that camera permission is missing.
            Environment.SetEnvironmentVariable("VELROTIA_CAMARA", null);
            Tocar("Foto");
            Assert.Contains("No cuenta con permisos para la camara", Aviso);
            Environment.SetEnvironmentVariable("VELROTIA_CAMARA", camara);
            // Five takes against a limit of four: the fifth gives the limit notice and the list
            // stays at 4 rows.
            for (var i = 0; i < 5; i++)
            {
                Tocar("Foto");
            }
            Assert.Contains("[Maximo 4 imagenes]", Aviso);
            Assert.Contains("Lista: 4 filas", Pantalla.Texto);
            // The deletion is checked three ways: the list row, the file on disk, and the
            // applicant's image rows in the database.
            var foto = App.Database.ObtenerImagenes("1798765432").Result.First().ubicacionImagen;
            Elegir("Lista", Path.GetFileName(foto));
            Assert.Contains("== ViewerDelete (modal)", Pantalla.Texto);
            Tocar("delete.png");
            Enviar("si");
            Assert.Contains("Lista: 3 filas", Pantalla.Texto);
            Assert.False(File.Exists(foto));
            Assert.Equal(3, App.Database.ObtenerImagenes("1798765432").Result.Count);

            Environment.SetEnvironmentVariable("VELROTIA_GPS", "-0.2,-78.5");
            Tocar("Nueva Ubicacion");
            // Answering "no" keeps the form open and stores nothing, even with every field valid.
            Grabar("no");
            Assert.Contains("== VerificacionView", Pantalla.Texto);
            Assert.Empty(App.Database.ObtenerTodasVerificaciones().Result);
            SinErrores();
        }

        [Fact]
        public void SinRedSeGuardaSinEnviarYNoVuelveAlBuscar()
        {
            AbrirDetalle();
            Tocar("Realizar Verificacion");
            Tocar("Foto");
            Elegir("Selector", "REGULAR");
            Escribir("Editor", "Vecinos confirman");
            // The network is cut only after the form is filled, so only the save is affected.
            Environment.SetEnvironmentVariable("VELROTIA_RED", "none");
            Grabar();
            Assert.Equal("[Verificacion Grabada] Verificacion Grabada Exitosamente", Aviso);
            // "REGULAR" is stored as rating 2, and the verification remains unsynced.
            Assert.Equal(2, Assert.Single(App.Database.VerifSinSincronizar().Result).CALIFICACION);
            Assert.DoesNotContain("recibida para", Servidor.Registro);

            Tocar("VERIFICACIONES");
            // Although it is only saved locally, the verification is already gone from the list.
            Assert.DoesNotContain(Ortiz, Pantalla.Texto);
            Tocar("Sincronizar Verificaciones");
            // Syncing verifications without a network only shows this notice.
            Assert.Contains("Debe tener una conexion de red activa", Aviso);
            SinErrores();
        }
    }
}
