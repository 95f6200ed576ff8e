/*
 * Drives the app's screens as the user jperez and checks three things: what the screens show, what
 * the local database holds afterwards, and what reached the test server. It reads the server
 * through its routes and through its request log. The private helpers set up the shared steps: log
 * in and open the list, pick a visit type, fill the form. Indicador and Pedidos look at the
 * server, through /api/indicadores and through counts of logged requests. The environment
 * variables VELROTIA_RED and VELROTIA_GPS, and the "IP" application property, switch the network
 * and the location off or point them elsewhere within a test.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xunit;

namespace VelroTia.Tests
{
    /// <summary>The route sheet and portfolio, client detail, recording a visit, deferring instalments.</summary>
    public class GestionesTests : Prueba
    {
        /// <summary>
        /// Every test starts here, so each one begins on the route sheet (Hoja de Ruta) list of the
        /// same user.
        /// </summary>
        void AbrirLista()
        {
            Abrir();
            Entrar("jperez", "1234");
            Tocar("GESTIONES");
        }

        /// <summary>
        /// The search for the type must leave exactly one row, or the assertion fails before the
        /// pick. So busqueda has to single out one visit type.
        /// </summary>
        string Tipo(string busqueda, string tipo)
        {
            Tocar("search.png");
            Escribir("Búsqueda", busqueda);
            Assert.Contains("Lista: 1 fila", Tocar("Búsqueda"));
            return Elegir("Lista", tipo);
        }

        string NuevaGestion(string busqueda, string tipo)
        {
            Tocar("Nueva Gestion");
            return Tipo(busqueda, tipo);
        }

        /// <summary>
        /// With telefono left null the phone field is not touched, so no number is typed into it.
        /// </summary>
        void Llenar(string referencia, string observacion, string telefono = null)
        {
            if (telefono != null)
            {
                Escribir("Campo [(Opcional)]", telefono);
            }
            Elegir("Selector", referencia);
            Escribir("Editor", observacion);
        }

        /// <summary>
        /// Picks the row whose user code is exactly "JPEREZ". This comparison is case-sensitive,
        /// unlike the server's, so First throws if the users file spells it any other way.
        /// </summary>
        float Indicador(string campo) => JsonDocument.Parse(Servidor.Leer("/api/indicadores")).RootElement.EnumerateArray()
            .First(i => i.GetProperty("CODIGO_USUARIO_GESTION").GetString() == "JPEREZ").GetProperty(campo).GetSingle();

        /// <summary>
        /// Every route expectation starts from the same saddr. Only daddr, the client's stored
        /// location, differs between the buttons.
        /// </summary>
        const string Ruta = "Abriendo http://maps.google.com/maps?saddr=-0.180653,-78.467838&daddr=";

        /// <summary>
        /// The server's gestionesrango route parses its dates as yyyy-MM-dd, and the server's dates
        /// come back in ISO form, which starts with the same text.
        /// </summary>
        static string Dia(int dias) => DateTime.Today.AddDays(dias).ToString("yyyy-MM-dd");

        /// <summary>
        /// Counts the lines of the ASP.NET Core request log, which begin "Request starting
        /// HTTP/1.1" followed by the method and URL. ruta is a regex, so ".*" skips the scheme and
        /// host. The trailing \b stops "/api/Formapago" from also matching a longer path.
        /// </summary>
        int Pedidos(string ruta) => Regex.Matches(Servidor.Registro, "Request starting HTTP/1.1 " + ruta + "\\b").Count;

        [Fact]
        public void LaListaMuestraHojaYCarteraFiltraRefrescaYAbreElCliente()
        {
            AbrirLista();
            var hoja = Pantalla.Texto;
            Assert.Contains("Hoja de Ruta", hoja);
            Assert.Contains("Lista: 3 filas", hoja);
            Assert.Contains("TORRES VEGA ANA LUCIA", hoja);
            Assert.DoesNotContain("SALAZAR", hoja);

            var cartera = Tocar("Interruptor");
            Assert.Contains("Texto: Cartera", cartera);
            Assert.Contains("Lista: 2 filas", cartera);
            Assert.Contains("SALAZAR PAREDES MARIA JOSE", cartera);
            Assert.DoesNotContain("GARCIA", cartera);

            // The leading space and the lower case test that the search ignores both.
            Escribir("Búsqueda", " salazar");
            Assert.Contains("Lista: 1 fila", Tocar("Búsqueda"));
            // Refreshing the list brings back both portfolio rows, so the refresh drops the search
            // filter.
            Assert.Contains("Lista: 2 filas", Enviar("refrescar " + Numero("Lista")));

            Tocar("Interruptor");
            Escribir("Búsqueda", "naranjos");
            Assert.Contains("Lista: 1 fila", Tocar("Búsqueda"));
            Assert.Contains("FAC002", Elegir("Lista", "TORRES"));
            SinErrores();
        }

        [Fact]
        public void UnaDescargaDeAyerPreguntaSiSeguirConEllaOBorrarla()
        {
            AbrirLista();
            // Dating the last download to yesterday is what makes opening a client ask whether to
            // keep the old portfolio.
            Application.Current.Properties["HoraSincroniza"] = DateTime.Now.AddDays(-1).ToString("G");
            Tocar("Interruptor");
            Elegir("Lista", "SALAZAR");
            Assert.Contains("cartera anterior", Pantalla.AlertaPendiente);
            Assert.Contains("SALAZAR PAREDES MARIA JOSE", Enviar("si"));

            Enviar("atras");
            Elegir("Lista", "GARCIA");
            // Answering no deletes the downloaded sheet and portfolio and the "loggin" property,
            // then returns to the main page.
            Assert.Contains("== MainPage", Enviar("no"));
            Assert.Empty(App.Database.ObtenerHojasRuta().Result);
            Assert.Empty(App.Database.ObtenerCarteraCompleta().Result);
            Assert.False(Application.Current.Properties.ContainsKey("loggin"));
            SinErrores();
        }

        [Fact]
        public void ElClienteMuestraSusDatosLlamaVeFotosAbreRutasYNuevaGestion()
        {
            AbrirLista();
            var cliente = Elegir("Lista", "GARCIA");
            foreach (var dato in new[] { "GARCIA MORA LUIS ALBERTO", "1712345678", "FAC001", "$184.84", "$872.1",
                "COMPROMISO DE PAGO", "MENSAJE CON FAMILIAR", "022445566", "FAC001_cedula.jpg", "FAC001_fachada.jpg" })
            {
                Assert.Contains(dato, cliente);
            }

            Tocar("phone.png");
            // The call goes to the mobile number, not to the landline 022445566 that the screen
            // also lists.
            Assert.Equal("Llamando a 0991112233", Aviso);
            // The server zips the photos whose file names contain the client's invoices, which is
            // why both FAC001 pictures appear above.
            Assert.Contains("== Viewer (modal)", Elegir("Lista", "fachada", Numero("Texto: Fotos")));
            Enviar("atras");
            Tocar("Ruta al Domicilio");
            Assert.Equal(Ruta + "-0.1865938,-78.4805214&mode=driving", Aviso);
            Tocar("Ruta al Trabajo");
            Assert.Equal(Ruta + "-0.1727403,-78.4876120&mode=driving", Aviso);
            Assert.Contains("== GestionPage", Tocar("Nueva Gestion"));
            SinErrores();
        }

        [Fact]
        public void LaFotoSeAmpliaAlrededorDelPellizcoSinDejarVacioSuLugar()
        {
            AbrirLista();
            Elegir("Lista", "GARCIA");
            Elegir("Lista", "fachada", Numero("Texto: Fotos"));
            // The picture fills 320x600 of the 360x640 screen; its centre stays under the fingers.
            Assert.Contains("fachada.jpg (x2, movida -160,-300)", Enviar("pellizcar 1 2"));
            // Closing the fingers at the bottom right corner would pull the picture off its top
            // left; it stops at the edge.
            Assert.Contains("fachada.jpg (x1.2, movida 0,0)", Enviar("pellizcar 1 0.6 1 1"));
            // A pinch factor of 2 takes the 320x600 picture to 640x1200. Shifting it by half its
            // size, -160,-300, keeps the centre in place. A further 0.6 gives x1.2, and 0.5 on top
            // of that would give 0.6. Instead the name shows with no zoom suffix at all, so the
            // picture is back to its plain size and not shrunk below it.
            Assert.Matches(@"fachada\.jpg\n", Enviar("pellizcar 1 0.5"));
            SinErrores();
        }

        [Fact]
        public void SoloHayBotonesDeRutaParaLasUbicacionesQueTiene()
        {
            AbrirLista();
            var torres = Elegir("Lista", "TORRES");
            Assert.Contains("Ruta al Domicilio", torres);
            Assert.DoesNotContain("Ruta al Trabajo", torres);
            Enviar("atras");

            Tocar("Interruptor");
            var salazar = Elegir("Lista", "SALAZAR");
            Assert.Contains("FAC004", salazar);
            Assert.Contains("0996667788", salazar);
            Tocar("Ruta al Trabajo");
            Assert.Equal(Ruta + "-0.2931847,-78.5501792&mode=driving", Aviso);
            Enviar("atras");
            Tocar("Interruptor");
            var cevallos = Elegir("Lista", "CEVALLOS");
            Assert.Contains("FAC005", cevallos);
            Assert.DoesNotContain("Ruta al", cevallos);
            SinErrores();
        }

        [Fact]
        public void GrabaUnaGestionLaEnviaConElTelefonoYMarcaAlCliente()
        {
            AbrirLista();
            Elegir("Lista", "GARCIA");
            var gestion = NuevaGestion("compromiso", "COMPROMISO");
            // The COMPROMISO type shows a promise date and no amount field. The COBRADO test below
            // checks the reverse.
            Assert.Contains("Campo []: COMPROMISO DE PAGO", gestion);
            Assert.Contains("Fecha Comp. Pago", gestion);
            Assert.DoesNotContain("Valor Cobrado", gestion);

            Enviar("fecha " + Numero("Fecha:") + " " + Dia(3));
            Llenar("ESPOSA", "PROMETE PAGAR EL JUEVES", "0998887766");
            // Choosing Casa stores ES_CLIENTE_UBICADO 1, and Trabajo stores 2, as the next test
            // checks.
            Tocar("Casa");
            Assert.Contains("Menú de Opciones", Tocar("Botón: Grabar"));
            Assert.Contains("Gestion Grabada y sincronizada Exitosamente, Telefono Agregado", Aviso);

            // The server's range route includes the whole of the last day, since it compares
            // against the day after. So a range of yesterday to tomorrow holds a visit recorded
            // now.
            var rango = Servidor.Leer("/api/gestionesrango/JPEREZ/" + Dia(-1) + "/" + Dia(1));
            Assert.Contains("PROMETE PAGAR EL JUEVES", rango);
            // The server reads the promise date as dd/MM/yyyy and serialises it as ISO. So this
            // line checks that the date chosen three days ahead made the round trip intact.
            Assert.Contains("\"FECHA_COMPROMISO_PAGO\":\"" + Dia(3), rango);
            // A ten-digit phone is posted once to GrabaTelefono, and that is why the notice ends
            // with "Telefono Agregado".
            Assert.Equal(1, Pedidos("POST .*/api/GrabaTelefono"));
            var local = App.Database.GestionesSincronizadas().Result.Single();
            Assert.Equal(1, local.ES_CLIENTE_UBICADO);
            Assert.Equal("ESPOSA", local.CONTACTO_GES);
            Assert.Equal("S", App.Database.ObtenerHR("FAC001").Result.GESTIONADO);
            Assert.Empty(App.Database.GestionesSinSincronizar().Result);
            SinErrores();
        }

        [Fact]
        public void ElTipoCobradoPideElValorYUnTelefonoIncompletoNoSeEnvia()
        {
            AbrirLista();
            Elegir("Lista", "TORRES");
            // Starting with COMPROMISO and then switching to COBRADO checks that changing the type
            // swaps the amount and date fields.
            NuevaGestion("compromiso", "COMPROMISO");
            var gestion = Tipo("cobrado", "COBRADO");
            Assert.Contains("Valor Cobrado", gestion);
            Assert.DoesNotContain("Fecha Comp. Pago", gestion);

            Escribir("Ingrese el Valor", "50.25");
            // This number has nine digits, one fewer than the ones that are sent, and the zero
            // count of GrabaTelefono requests below shows it was not sent.
            Llenar("CLIENTE", "PAGA UNA CUOTA", "099888776");
            Tocar("Trabajo");
            Tocar("Botón: Grabar");
            Assert.Equal("[Gestion Enviada] Gestion Grabada y sincronizada Exitosamente", Aviso);
            // 50.25 is exact as a float, so the equality holds without tolerance.
            Assert.Equal(50.25f, Indicador("VALOR_COBRADO"));
            Assert.Equal(0, Pedidos("POST .*/api/GrabaTelefono"));
            var local = App.Database.GestionesSincronizadas().Result.Single();
            Assert.Equal(2, local.ES_CLIENTE_UBICADO);
            Assert.Equal("", local.FECHA_COMPROMISO_PAGO);
            SinErrores();
        }

        [Fact]
        public void SinRedLaGestionQuedaGuardadaYPendiente()
        {
            AbrirLista();
            // The "none" value makes the app save the visit and the phone locally without sending
            // them. The NUM_GESTIONES check of 0 confirms that nothing reached the server.
            Environment.SetEnvironmentVariable("VELROTIA_RED", "none");
            Tocar("Interruptor");
            Elegir("Lista", "SALAZAR");
            NuevaGestion("familiar", "MENSAJE");
            Llenar("HIJOS", "SE DEJA RECADO", "0991231234");
            Tocar("Botón: Grabar");
            Assert.Equal("[Gestion Grabada] Gestion Grabada Exitosamente", Aviso);
            Assert.Single(App.Database.GestionesSinSincronizar().Result);
            Assert.Single(App.Database.TelefonosSinSincronizar().Result);
            Assert.Equal("S", App.Database.ObtenerCartera("FAC004").Result.GESTIONADO);
            Assert.Equal(0f, Indicador("NUM_GESTIONES"));

            // With network but no server answering, the visit is kept to be sent later.
            Environment.SetEnvironmentVariable("VELROTIA_RED", null);
            // Nothing listens on port 1, so sending fails. The second visit is kept unsent next to
            // the first one, which makes the count 2.
            Application.Current.Properties["IP"] = "http://127.0.0.1:1";
            Tocar("GESTIONES");
            Elegir("Lista", "GARCIA");
            NuevaGestion("familiar", "MENSAJE");
            Llenar("CLIENTE", "NO ABRE LA PUERTA");
            Assert.Contains("Menú de Opciones", Tocar("Botón: Grabar"));
            Assert.Equal("[Gestion Grabada] Gestion Grabada Exitosamente, no se pudo sincronizar", Aviso);
            Assert.Equal(2, App.Database.GestionesSinSincronizar().Result.Count);
            SinErrores();
        }

        [Fact]
        public void ElFormularioPideTipoReferenciaObservacionYUbicacion()
        {
            AbrirLista();
            Elegir("Lista", "GARCIA");
            Tocar("Nueva Gestion");
            // Each of the three saves lacks one thing: first everything, then the reference, then
            // the observation once it is cleared. Each save gets the same warning, which is why
            // the count below is 3.
            Tocar("Botón: Grabar");
            Tocar("search.png");
            Elegir("Lista", "NO UBICADO");
            Escribir("Editor", "NADIE EN CASA");
            Tocar("Botón: Grabar");
            Escribir("Editor", "");
            Elegir("Selector", "VECINOS");
            Tocar("Botón: Grabar");
            Assert.Equal(3, Pantalla.Avisos.Count(a => a.Contains("Asegurese de seleccionar poner un tipo de gestion")));

            Escribir("Editor", "NADIE EN CASA");
            // With type, reference and observation all filled, clearing this variable leaves the
            // location as the only thing missing.
            Environment.SetEnvironmentVariable("VELROTIA_GPS", null);
            Tocar("Botón: Grabar");
            Assert.Contains("Debe Tener encendida la Ubicacion", Aviso);
            // Neither the local store nor the server's indicator holds a visit after the failed
            // saves.
            Assert.Empty(App.Database.CuentaGestionesRealizadas().Result);
            Assert.Equal(0f, Indicador("NUM_GESTIONES"));
            SinErrores();
        }

        [Fact]
        public void DifiereDosCuotasYAlGrabarLaGestionSeEnvian()
        {
            AbrirLista();
            Elegir("Lista", "GARCIA");
            NuevaGestion("diferi", "DIFERIMIENTO");
            // GARCIA has four instalments. Two of them are switched on below, which matches the
            // deferred count of 2.
            Assert.Contains("Lista: 4 filas", Tocar("Seleccionar cuotas a Diferir"));
            Tocar("Interruptor");
            Tocar("Interruptor: apagado");
            Escribir("Celular", "0991234567");
            Escribir("Email", "luis@correo.com");
            Assert.Contains("== GestionPage", Tocar("Grabar Cuotas"));
            Assert.Contains("Las cuotas fueron grabadas exitosamente", Aviso);
            Assert.Equal(2, App.Database.ObtenerCantidadCuotasDiferidas("FAC001").Result);

            Llenar("CLIENTE", "ACEPTA DIFERIR DOS CUOTAS");
            Tocar("Botón: Grabar");
            Assert.Equal("[Gestion Enviada] Gestion Grabada y sincronizada Exitosamente, Cuotas Grabadas", Aviso);
            // One Formapago post goes out per deferred instalment, and only when the visit is
            // saved.
            Assert.Equal(2, Pedidos("POST .*/api/Formapago"));
            // Once a Formapago post names a voucher, the server returns no instalments for it, and
            // this empty list shows the deferral was recorded.
            Assert.Equal("[]", Servidor.Leer("/api/cuotas/FAC001/JPEREZ"));
            Assert.Equal(0, App.Database.ObtenerCantidadCuotas("FAC001").Result);

            Tocar("GESTIONES");
            Elegir("Lista", "GARCIA");
            NuevaGestion("diferi", "DIFERIMIENTO");
            // A second attempt at deferring stays on the visit form with a notice instead of
            // opening the instalments.
            Assert.Contains("== GestionPage", Tocar("Seleccionar cuotas a Diferir"));
            Assert.Contains("ya se le realizo el Diferimiento", Aviso);
            Assert.False(Xamarin.Essentials.DeviceDisplay.KeepScreenOn);
            SinErrores();
        }

        [Fact]
        public void ElDiferimientoPideCelularCargaUnaVezYNoSeGrabaSinCuotas()
        {
            AbrirLista();
            Elegir("Lista", "GARCIA");
            NuevaGestion("diferi", "DIFERIMIENTO");
            Tocar("Seleccionar cuotas a Diferir");
            Tocar("Cancelar");
            Tocar("Seleccionar cuotas a Diferir");
            // Cancelling and reopening the instalments makes no second request, so the list is
            // fetched only once per visit.
            Assert.Equal(1, Pedidos("GET .*/api/cuotas/FAC001/"));
            // Without a mobile number the instalments window stays open.
            Assert.Contains("== CuotasView (modal)", Tocar("Grabar Cuotas"));
            Assert.Contains("Debe ingresar por lo menos el numero celular", Aviso);
            Escribir("Celular", "0991234567");
            Tocar("Grabar Cuotas");

            Llenar("CLIENTE", "NO ELIGE CUOTAS", "0997776655");
            Tocar("Botón: Grabar");
            // Saving the visit with no instalment chosen sends no Formapago request. The server
            // therefore still hands out FAC001's instalments.
            Assert.Contains("sin cuotas a diferir", Aviso);
            Assert.Equal(0, Pedidos("POST .*/api/Formapago"));
            Assert.Contains("FAC001", Servidor.Leer("/api/cuotas/FAC001/JPEREZ"));
            SinErrores();
        }
    }
}
