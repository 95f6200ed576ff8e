/*
 * Drives the app from its start page. Each test opens the app with the base class helpers and acts
 * on the terminal screen by label. It then checks the result in the last notice, the local
 * database or the screen text. The tests cover where a saved session lands after a restart, a data
 * download followed by a login with no network, the download's notices when there is no user, no
 * server or power saving is on, and the login's refusals. Each test ends with SinErrores, so any
 * error the screen recorded fails it.
 */
using Xamarin.Forms;
using Xunit;

namespace VelroTia.Tests
{
    /// <summary>
    /// Start, download a collector's data, log in offline.
    /// </summary>
    public class InicioTests : Prueba
    {
        [Fact]
        public void ArrancaEnElLoginYTrasGuardarLaSesionEnElMenu()
        {
            Abrir();
            Assert.Contains("== MainPage", Pantalla.Texto);
            // The "loggin" property is set and then the app is restarted. Reiniciar quits first,
            // so the property is saved before the next start reads it and opens on the menu.
            Application.Current.Properties["loggin"] = true;
            Reiniciar();
            Assert.Contains("Menú de Opciones", Pantalla.Texto);
            SinErrores();
        }

        [Fact]
        public void DescargaLosDatosDelGestorYEntraSinRed()
        {
            Abrir();
            Descargar("jperez");
            Assert.Equal("» [Información] DATOS SINCRONIZADOS EXITOSAMENTE", "» " + Aviso);
            // The expected counts follow from the data the server process serves for this user. If
            // that data changes, these numbers change with it.
            Assert.Equal(3, App.Database.ObtenerHojasRuta().Result.Count);
            Assert.Equal(2, App.Database.ObtenerCarteraCompleta().Result.Count);
            Assert.Equal(3, App.Database.ObtenerUsuarios().Result.Count);

            // VELROTIA_RED set to "none" cuts the network for the login that follows, so it can
            // only succeed against the users just stored locally.
            System.Environment.SetEnvironmentVariable("VELROTIA_RED", "none");
            Escribir("Campo [Usuario]", "jperez");
            Escribir("Campo [Contraseña]", "1234");
            Tocar("Iniciar Sesion");
            Assert.Contains("Bienvenido JPEREZ", Aviso);
            var menu = Pantalla.Texto;
            Assert.Contains("JPEREZ", menu);
            Assert.Contains(Xamarin.Essentials.AppInfo.VersionString, menu);
            // A collector's menu must not offer supervision. In SincronizacionTests the supervisor
            // account does reach that entry.
            Assert.DoesNotContain("SUPERVISION", menu);
            SinErrores();
        }

        [Fact]
        public void LaDescargaAvisaSinUsuarioSinServidorYEnAhorro()
        {
            Abrir();
            Tocar("users.png");
            Assert.Contains("Primero Ingrese su Usuario", Aviso);

            // Port 1 on loopback refuses the connection. The app is restarted after the variable
            // changes, so the download runs in an app started with the unreachable address.
            System.Environment.SetEnvironmentVariable("VELROTIA_IP", "http://127.0.0.1:1");
            Reiniciar();
            Descargar("jperez");
            Assert.Contains("ERROR---->", Aviso);

            // The address is still unreachable here, yet the expected notice is the power-saving
            // one.
            System.Environment.SetEnvironmentVariable("VELROTIA_AHORRO", "1");
            Descargar("jperez");
            Assert.Contains("apagar el modo ahorro", Aviso);
            SinErrores();
        }

        [Fact]
        public void ElLoginRechazaSinDescargaCamposVaciosYClaveErrada()
        {
            Abrir();
            Escribir("Campo [Usuario]", "jperez");
            Escribir("Campo [Contraseña]", "1234");
            Tocar("Iniciar Sesion");
            // Before any download no users are stored, so even the right key is refused.
            Assert.Contains("Aun no ha sincronizado los datos", Aviso);

            Descargar("jperez");
            // No password has been typed since the start, so the empty-field check fires.
            Tocar("Iniciar Sesion");
            Assert.Contains("no pueden estar vacíos", Aviso);

            Escribir("Campo [Usuario]", "jperez");
            Escribir("Campo [Contraseña]", "5678");
            Tocar("Iniciar Sesion");
            Assert.Contains("Usuario y Contraseña no coinciden", Aviso);
            // A wrong key leaves the app on the start page.
            Assert.Contains("== MainPage", Pantalla.Texto);
            SinErrores();
        }
    }
}
