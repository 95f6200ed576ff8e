/*
 * Base for the app's end-to-end tests. A static constructor fixes one data folder per test
 * process. Each test's constructor sets the variables that act as the phone's location, battery,
 * camera and network, and starts a server process that publishes its address through VELROTIA_IP
 * and VELROTIA_GRAFICOS. It then wipes the local database and other app files before the test
 * opens the app. Helpers find on-screen elements by their text and send terminal commands to them,
 * and Dispose quits the screen and kills the server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using VelroTia.Terminal;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Terminal;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelroTia.Tests
{
    /// <summary>
    /// Each test starts the app as the head does, on a phone with location, charge and network,
    /// against its own server stand-in on a free loopback port, with the local data wiped.
    /// </summary>
    public abstract class Prueba : IDisposable
    {
        /// <summary>
        /// The process id in the folder name keeps two concurrent test runs from sharing one data
        /// folder.
        /// </summary>
        static readonly string Datos = Path.Combine(Path.GetTempPath(), "velrotia-pruebas-" + Environment.ProcessId);

        static Prueba()
        {
            // This is set once, in the static constructor, so it is in place before any instance
            // constructor calls Program.Preparar.
            Environment.SetEnvironmentVariable("VELROTIA_DATOS", Datos);
        }

        protected readonly Servidor Servidor;
        protected Pantalla Pantalla;

        protected Prueba()
        {
            Environment.SetEnvironmentVariable("VELROTIA_GPS", "-0.180653,-78.467838");
            Environment.SetEnvironmentVariable("VELROTIA_BATERIA", "80");
            // Variables survive from one test to the next in the same process, so these are
            // cleared to undo whatever the previous test switched on.
            Environment.SetEnvironmentVariable("VELROTIA_AHORRO", null);
            Environment.SetEnvironmentVariable("VELROTIA_RED", null);
            Servidor = new Servidor();
            // The camera variable points at an image inside the server's folder, so it can only be
            // set once Servidor exists and Carpeta is known.
            Environment.SetEnvironmentVariable("VELROTIA_CAMARA", Path.Combine(Servidor.Carpeta, "data", "imagenes", "FAC006_fachada.jpg"));
            Program.Preparar();
            // Preparar runs first because the wipe goes through App.Database. Wait blocks until
            // the wipe has finished, before the files are enumerated.
            App.Database.EliminaBase().Wait();
            // Every entry in the app data folder is removed except those whose path contains
            // "cobrax.db3". The database file is skipped because it was emptied just above.
            foreach (var entrada in Directory.EnumerateFileSystemEntries(FileSystem.AppDataDirectory).Where(e => !e.Contains("cobrax.db3")))
            {
                if (Directory.Exists(entrada))
                {
                    Directory.Delete(entrada, true);
                }
                else
                {
                    File.Delete(entrada);
                }
            }
        }

        public void Dispose()
        {
            // Pantalla is still null if a test never called Abrir, hence the null-conditional.
            Pantalla?.Salir();
            Servidor.Dispose();
        }

        protected void Abrir()
        {
            Program.Preparar();
            // Preparar runs on every open, including the one inside Reiniciar.
            Pantalla = Pantalla.Iniciar(() => new App());
        }

        /// <summary>
        /// Quits (the app sleeps and saves its properties) and starts it again.
        /// </summary>
        protected void Reiniciar()
        {
            Pantalla.Salir();
            Abrir();
        }

        protected string Enviar(string comando)
        {
            return Pantalla.Enviar(comando);
        }

        /// <summary>
        /// The number of the first element shown whose line holds the text, after the given one.
        /// </summary>
        protected int Numero(string texto, int despues = 0)
        {
            var pantalla = Pantalla.Texto;
            foreach (var linea in pantalla.Split('\n'))
            {
                // Screen lines look like a number followed by a description. For example, with
                // despues 5, the lines "3 Botón: A" and "7 Botón: A" give 7, the first match whose
                // number is above 5.
                var m = Regex.Match(linea, @"^\s*(\d+)\s+(.*)$");
                if (m.Success && int.Parse(m.Groups[1].Value) > despues && m.Groups[2].Value.Contains(texto))
                {
                    return int.Parse(m.Groups[1].Value);
                }
            }
            // The test fails with the whole screen in the message, so the missing label can be
            // seen.
            throw new Xunit.Sdk.XunitException("No se ve «" + texto + "» en:\n" + pantalla);
        }

        /// <summary>
        /// despues picks a later element when the same text appears more than once.
        /// </summary>
        protected string Tocar(string texto, int despues = 0)
        {
            return Enviar("tocar " + Numero(texto, despues));
        }

        protected string Escribir(string campo, string texto)
        {
            // The text follows the number after a single space. It is also called with an empty
            // text to clear a field.
            return Enviar("escribir " + Numero(campo) + " " + texto);
        }

        protected string Elegir(string elemento, string opcion, int despues = 0)
        {
            return Enviar("elegir " + Numero(elemento, despues) + " " + opcion);
        }

        /// <summary>
        /// The last notice shown, e.g. a one-button alert "[Title] Message".
        /// </summary>
        protected string Aviso => Pantalla.Avisos.LastOrDefault() ?? "";

        protected void Descargar(string usuario)
        {
            Escribir("Campo [Usuario]", usuario);
            // Touching the users.png icon after typing a user name starts the download for that
            // user.
            Tocar("users.png");
        }

        protected void Entrar(string usuario, string clave)
        {
            // Login is refused until data has been downloaded, so Entrar always downloads first
            // and then types both fields.
            Descargar(usuario);
            Escribir("Campo [Usuario]", usuario);
            Escribir("Campo [Contraseña]", clave);
            Tocar("Iniciar Sesion");
        }

        protected void SinErrores()
        {
            // This fails on any error the screen recorded, even when every assertion before it
            // passed.
            Assert.Empty(Pantalla.Errores);
        }
    }

    /// <summary>
    /// The server stand-in, started as its own process on a free loopback port; the app is
    /// pointed at it by VELROTIA_IP, and the map's icons by VELROTIA_GRAFICOS.
    /// </summary>
    public sealed class Servidor : IDisposable
    {
        readonly Process proceso;
        readonly List<string> registro = new List<string>();

        public string Direccion { get; }

        public string Carpeta { get; }

        public Servidor()
        {
            // The server dll path comes from an AssemblyMetadata attribute with the key
            // "Servidor". First throws if it is missing, which fails every test in its
            // constructor.
            var dll = typeof(Servidor).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "Servidor").Value;
            Carpeta = Path.GetDirectoryName(Path.GetFullPath(dll));
            var inicio = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            inicio.ArgumentList.Add(dll);
            inicio.ArgumentList.Add("--urls");
            // Port 0 lets the operating system pick a free port. The actual address is only known
            // from the server's "Now listening on" line.
            inicio.ArgumentList.Add("http://127.0.0.1:0");
            var listo = new ManualResetEventSlim();
            string direccion = null;
            proceso = Process.Start(inicio);
            proceso.OutputDataReceived += (s, e) =>
            {
                // A null Data marks the end of the output stream.
                if (e.Data == null)
                {
                    return;
                }
                // Output lines arrive on another thread, so the list is locked here and in
                // Registro.
                lock (registro)
                {
                    registro.Add(e.Data);
                }
                var m = Regex.Match(e.Data, @"Now listening on: (http://127\.0\.0\.1:\d+)");
                if (m.Success)
                {
                    direccion = m.Groups[1].Value;
                    listo.Set();
                }
            };
            proceso.BeginOutputReadLine();
            // The constructor waits up to 60 seconds for the listening line. If the line never
            // comes, the test fails here instead of talking to nothing.
            Assert.True(listo.Wait(TimeSpan.FromSeconds(60)), "El servidor no arrancó");
            // direccion is written on the output thread before listo.Set, so it has its value once
            // the wait succeeds.
            Direccion = direccion;
            // Every app start in this test then points at this server.
            Environment.SetEnvironmentVariable("VELROTIA_IP", Direccion);
            Environment.SetEnvironmentVariable("VELROTIA_GRAFICOS", Direccion);
        }

        /// <summary>
        /// What the server has logged so far.
        /// </summary>
        public string Registro
        {
            get
            {
                lock (registro)
                {
                    return string.Join("\n", registro);
                }
            }
        }

        public string Leer(string ruta)
        {
            using (var cliente = new HttpClient())
            {
                // This blocks on the result. ruta is appended directly to the address, so it must
                // begin with "/".
                return cliente.GetStringAsync(Direccion + ruta).Result;
            }
        }

        public void Dispose()
        {
            // Kill(true) also ends the process's children. WaitForExit makes sure it has ended
            // before the next test starts another.
            proceso.Kill(true);
            proceso.WaitForExit();
        }
    }
}
