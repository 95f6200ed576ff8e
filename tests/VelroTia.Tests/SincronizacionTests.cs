/*
 * Tests the sync screen, the supervisor screens, and what happens on resume and log-out. A shared
 * helper records one visit from the menu. The tests switch VELROTIA_RED to decide whether saving
 * or resuming can reach the server, then check the notice, the pending list in the local database
 * and the counts the server reports at /api/indicadores. Supervision is reached by logging the
 * collector out and the supervisor account in, and its screens show what the collector sent.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace VelroTia.Tests
{
    /// <summary>
    /// The sync screen, supervision, and what happens on resume and log out.
    /// </summary>
    public class SincronizacionTests : Prueba
    {
        /// <summary>
        /// Records a visit to the first client of the route sheet from the menu, back to the menu.
        /// </summary>
        void GrabarGestion()
        {
            // This expects a logged-in collector with the menu showing. Every step picks by label,
            // so renaming a label on these screens breaks all three tests.
            Tocar("Botón: GESTIONES");
            Elegir("Lista:", "GARCIA MORA");
            Tocar("Botón: Nueva Gestion");
            Tocar("search.png");
            Elegir("Lista:", "MENSAJE CON FAMILIAR");
            Elegir("Selector", "CLIENTE");
            Escribir("Editor", "DEJA RECADO CON LA HIJA");
            Tocar("Botón: Grabar");
        }

        [Fact]
        public void LaPantallaDeSincronizacionEnviaLoPendienteYRespalda()
        {
            Abrir();
            Entrar("jperez", "1234");
            // With the network off before saving, the visit stays pending locally and the sync
            // screen has something to send.
            Environment.SetEnvironmentVariable("VELROTIA_RED", "none");
            GrabarGestion();
            Assert.Contains("[Gestion Grabada] Gestion Grabada Exitosamente", Aviso);
            Tocar("Botón: SINCRONIZAR GESTIONES");
            Tocar("Botón: Sincronizar");
            Assert.Contains("No existe conectividad con el servidor", Aviso);

            Environment.SetEnvironmentVariable("VELROTIA_RED", null);
            Tocar("Botón: Sincronizar");
            Assert.Contains("Se ha sincronizado Correctamente", Aviso);
            var pantalla = Pantalla.Texto;
            // One visit out of the three route sheets downloaded at login.
            Assert.Contains("# Gestiones: 1 de 3", pantalla);
            // Spaces are stripped so the check does not depend on how the JSON is formatted.
            Assert.Contains("\"NUM_GESTIONES\":1", Servidor.Leer("/api/indicadores").Replace(" ", ""));
            Assert.Empty(App.Database.GestionesSinSincronizar().Result);

            Tocar("Botón: Enviar Respaldo");
            Assert.Contains("respaldos@soporte.example", Aviso);
            Assert.Contains("cobrax.db3", Aviso);
            SinErrores();
        }

        [Fact]
        public void ElSupervisorVeIndicadoresYGestionesEnElMapa()
        {
            Abrir();
            Entrar("jperez", "1234");
            GrabarGestion();
            // With the network on, saving sends the visit at once, so the supervisor sees it
            // without a sync step.
            Assert.Contains("Gestion Grabada y sincronizada Exitosamente", Aviso);
            Tocar("Botón: CERRAR SESION");
            // "si" answers the log-out confirmation.
            Enviar("si");
            Entrar("super", "9999");
            Tocar("Botón: SUPERVISION");
            Tocar("Botón: INDICADORES");
            var indicadores = Pantalla.Texto;
            Assert.Contains("Lista: 2 filas", indicadores);
            Assert.Contains("Gestor: JPEREZ", indicadores);
            Assert.Contains("# Gest: 1", indicadores);
            // Only the text after the list header is searched, so the supervisor account itself
            // must not appear among the listed collectors.
            Assert.DoesNotContain("SUPER", indicadores.Substring(indicadores.IndexOf("Lista:")));

            Enviar("atras");
            Tocar("Botón: GESTIONES EN MAPA");
            Tocar("Botón: Cargar Gestiones");
            // Loading without choosing a collector only gives a notice.
            Assert.Contains("Debe seleccionar un Gestor", Aviso);
            Elegir("Selector", "JPEREZ");
            // The start date is set to yesterday, and the visit recorded today is still expected
            // among the results.
            Enviar("fecha " + Numero("Fecha: ") + " " + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
            Tocar("Botón: Cargar Gestiones");
            var mapa = Pantalla.Texto;
            Assert.Contains("GARCIA MORA LUIS ALBERTO", mapa);
            Assert.Contains("MENSAJE CON FAMILIAR", mapa);

            // The server stops answering: the map says so and keeps no earlier pins, and the
            // indicators stop loading.
            Application.Current.Properties["IP"] = "http://127.0.0.1:1";
            Tocar("Botón: Cargar Gestiones");
            Assert.StartsWith("[Error]", Aviso);
            Assert.DoesNotContain("GARCIA MORA LUIS ALBERTO", Pantalla.Texto);
            Enviar("atras");
            Tocar("Botón: INDICADORES");
            Assert.DoesNotContain("Cargando...", Pantalla.Texto);

            // With the location off, the map opens with no centre.
            Enviar("atras");
            Environment.SetEnvironmentVariable("VELROTIA_GPS", null);
            // Tocar returns the reply to its command, so this checks the map page as it opens with
            // no location.
            Assert.Contains("Mapa: sin región", Tocar("Botón: GESTIONES EN MAPA"));
            SinErrores();
        }

        [Fact]
        public void AlVolverConRedEnviaLoPendienteYCerrarSesionBorraTodo()
        {
            Abrir();
            Entrar("jperez", "1234");
            Environment.SetEnvironmentVariable("VELROTIA_RED", "none");
            GrabarGestion();
            // "reanudar" resumes the app. With no network the visit is still pending afterwards.
            Enviar("reanudar");
            Assert.Single(App.Database.GestionesSinSincronizar().Result);

            Environment.SetEnvironmentVariable("VELROTIA_RED", null);
            Enviar("reanudar");
            // On resume with the network back, the pending visit is sent and this notice confirms
            // it.
            Assert.Equal("Gestiones Sincronizadas", Aviso);
            Assert.Empty(App.Database.GestionesSinSincronizar().Result);
            Assert.Contains("\"NUM_GESTIONES\":1", Servidor.Leer("/api/indicadores").Replace(" ", ""));

            Tocar("Botón: CERRAR SESION");
            Enviar("si");
            Assert.Contains("== MainPage", Pantalla.Texto);
            // Logging out empties the stored route sheets.
            Assert.Empty(App.Database.ObtenerHojasRuta().Result);
            // After a restart the start page is still shown, so the session does not come back.
            Reiniciar();
            Assert.Contains("== MainPage", Pantalla.Texto);
            SinErrores();
        }
    }
}
