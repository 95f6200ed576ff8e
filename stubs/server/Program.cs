// Stands in for the company's REST server, which does not exist here. It serves the routes the app
// calls under /api/ from the seed files in data/ (copied beside the assembly), keeps what the app
// posts in memory for the run, and computes indicators and visit ranges from it. It also serves
// the map's pin icons at /chart, in place of the chart service that no longer exists.
// Start: dotnet run --project stubs/server -- --urls http://127.0.0.1:5000
using System.Buffers.Binary;
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Unicode;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(SoloLoopback(builder.Configuration["urls"]));
builder.Services.ConfigureHttpJsonOptions(opciones =>
{
    opciones.SerializerOptions.PropertyNamingPolicy = null;
    opciones.SerializerOptions.Encoder = JavaScriptEncoder.Create(UnicodeRanges.All);
});
var app = builder.Build();

var carpeta = Path.Combine(AppContext.BaseDirectory, "data");
var carpetaImagenes = Path.Combine(carpeta, "imagenes");
var hoja = Leer("hoja.json");
var cartera = Leer("cartera.json");
var ubicaciones = Leer("ubicaciones.json");
var tiposUbicaciones = Leer("tiposubicaciones.json");
var tiposGestiones = Leer("tiposgestiones.json");
var ultimasGestiones = Leer("ultimasgestiones.json");
var usuarios = Leer("usuarios.json");
var verificaciones = Leer("verificaciones.json");
var telefonos = Leer("telefonos.json");
var cuotas = Leer("cuotas.json");

// What the app posts, kept for the run only.
var candado = new object();
var gestionesRecibidas = new List<JsonObject>();
var verificacionesRecibidas = new List<JsonObject>();
var telefonosRecibidos = new List<JsonObject>();
var cuotasRecibidas = new List<JsonObject>();
var diferidos = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
var imagenesRecibidas = new Dictionary<string, List<(string Nombre, byte[] Datos)>>(StringComparer.OrdinalIgnoreCase);

var api = app.MapGroup("/api");

api.MapGet("hoja/{gestor}", (string gestor) => DelGestor(hoja, gestor));
api.MapGet("cartera/{gestor}", (string gestor) => DelGestor(cartera, gestor));
api.MapGet("ubicaciones/{gestor}", (string gestor) => DelGestor(ubicaciones, gestor));
api.MapGet("ultimasgestiones/{gestor}", (string gestor) => DelGestor(ultimasGestiones, gestor));
// A verification already done (one was posted for that person) is no longer handed out.
api.MapGet("verificaciones/{gestor}", (string gestor) =>
{
    var hechas = Copia(verificacionesRecibidas);
    return DelGestor(verificaciones, gestor).Where(v => !hechas.Any(r => Igual(Texto(r, "COD_PERSONA"), Texto(v, "COD_CLIENTEH")))).ToList();
});
api.MapGet("telefonos/{gestor}", (string gestor) => DelGestor(telefonos, gestor));
api.MapGet("tiposubicaciones", () => tiposUbicaciones);
api.MapGet("tiposgestiones", () => tiposGestiones);
api.MapGet("usuarios", () => usuarios);

// The app finds a client's photos by the invoice in the file name.
api.MapGet("downloadimage/{gestor}", (string gestor) =>
{
    var facturas = DelGestor(hoja, gestor).Concat(DelGestor(cartera, gestor)).Select(f => Texto(f, "FACTURA"));
    return Zip(facturas, "imagenes_" + gestor);
});

// A verification's photos hold its voucher and the person in their names.
api.MapGet("ImgVerif/{user}", (string user) =>
{
    var comprobantes = DelGestor(verificaciones, user).Select(v => Texto(v, "COD_COMPROBANTE"));
    return Zip(comprobantes, "verificaciones_" + user);
});

// Once a voucher's instalments have been deferred (a Formapago post), there are none left to defer.
api.MapGet("cuotas/{comprobante}/{user}", (string comprobante, string user) =>
{
    lock (candado)
    {
        if (diferidos.Contains(comprobante))
        {
            return new List<JsonObject>();
        }
    }
    return cuotas.Where(c => Igual(Texto(c, "COD_COMPROBANTE"), comprobante)).ToList();
});

api.MapPost("grabargestiones", (JsonObject fila) => Guardar(gestionesRecibidas, fila, "grabargestiones", "CODIGO_USUARIO_GESTION"));
api.MapPost("grabaverificacion", (JsonObject fila) => Guardar(verificacionesRecibidas, fila, "grabaverificacion", "COD_PERSONA"));
api.MapPost("GrabaTelefono", (JsonObject fila) => Guardar(telefonosRecibidos, fila, "GrabaTelefono", "NUMERO_TELEFONO"));
api.MapPost("Formapago", (JsonObject fila) =>
{
    var comprobante = Texto(fila, "COD_COMPROBANTE");
    var respuesta = Guardar(cuotasRecibidas, fila, "Formapago", "COD_COMPROBANTE");
    if (comprobante != "")
    {
        lock (candado)
        {
            diferidos.Add(comprobante);
        }
    }
    return respuesta;
});

api.MapPost("UploadImage", async (HttpRequest peticion) =>
{
    if (!peticion.HasFormContentType)
    {
        return Results.BadRequest("Se espera multipart/form-data con file y cedula");
    }
    var formulario = await peticion.ReadFormAsync();
    var archivo = formulario.Files.GetFile("file");
    var cedula = formulario["cedula"].ToString().Trim();
    if (archivo == null || archivo.Length == 0 || cedula == "")
    {
        return Results.BadRequest("Faltan el archivo (file) o la cedula");
    }
    var memoria = new MemoryStream();
    await archivo.CopyToAsync(memoria);
    var nombre = Path.GetFileName(archivo.FileName);
    lock (candado)
    {
        if (!imagenesRecibidas.TryGetValue(cedula, out var lista))
        {
            lista = new List<(string Nombre, byte[] Datos)>();
            imagenesRecibidas[cedula] = lista;
        }
        lista.Add((nombre, memoria.ToArray()));
    }
    // The server's log says what arrived, as the company's does.
    var recibida = "Imagen " + nombre + " recibida para " + cedula;
    Console.WriteLine(recibida);
    return Results.Text(recibida);
});

api.MapGet("indicadores", () =>
{
    var gestiones = Copia(gestionesRecibidas);
    var verificadas = Copia(verificacionesRecibidas);
    return usuarios.Select(u =>
    {
        var usuario = Texto(u, "USUARIO_ORACLE");
        var codigo = Texto(u, "COD_VENDEDOR");
        var suyas = gestiones.Where(g => Igual(Texto(g, "CODIGO_USUARIO_GESTION"), usuario)).ToList();
        return new Indicador(
            usuario,
            suyas.Count,
            codigo == "" ? 0 : verificadas.Count(v => Igual(Texto(v, "COD_PERSONA_AGE"), codigo)),
            (float)suyas.Sum(g => Numero(g, "VALOR_COBRADO")),
            Igual(Texto(u, "TIPO"), "CV") ? "Campo" : "Oficina",
            Texto(u, "GRUPO"),
            Texto(u, "AGENCIA"));
    }).ToList();
});

api.MapGet("gestionesrango/{gestor}/{desde}/{hasta}", (string gestor, string desde, string hasta) =>
{
    var inicio = LeerFecha(desde, "yyyy-MM-dd");
    var fin = LeerFecha(hasta, "yyyy-MM-dd");
    if (inicio == null || fin == null)
    {
        return Results.BadRequest("Las fechas van como yyyy-MM-dd");
    }
    var antesDe = fin.Value.AddDays(1);
    var filas = new List<Realizada>();

    foreach (var g in Copia(gestionesRecibidas).Where(g => Igual(Texto(g, "CODIGO_USUARIO_GESTION"), gestor)))
    {
        var fecha = LeerFecha(Texto(g, "FECHA_ADICION"), FormatosFechaHora);
        if (fecha == null || fecha < inicio || fecha >= antesDe)
        {
            continue;
        }
        var factura = Texto(g, "CODIGO_COMPROBANTE");
        var credito = hoja.Concat(cartera).FirstOrDefault(f => Igual(Texto(f, "FACTURA"), factura));
        var tipo = tiposGestiones.FirstOrDefault(t => Igual(Texto(t, "CODIGO"), Texto(g, "CODIGO_TIPO_GESTION")));
        filas.Add(new Realizada(
            0,
            Texto(credito, "CLIENTE"),
            Texto(tipo, "NOMBRE"),
            Texto(g, "OBSERVACIONES"),
            fecha.Value,
            LeerFecha(Texto(g, "FECHA_COMPROMISO_PAGO"), FormatosFecha),
            (float)Numero(g, "VALOR_COBRADO"),
            (float)Numero(g, "Latitud"),
            (float)Numero(g, "Longitud"),
            LeerFecha(Texto(g, "FECHA_TRANSACCION"), FormatosFechaHora) ?? fecha.Value,
            (double)Numero(g, "PORC_BATERIA_GES"),
            Texto(g, "CODIGO_USUARIO_GESTION"),
            factura));
    }

    var usuario = usuarios.FirstOrDefault(u => Igual(Texto(u, "USUARIO_ORACLE"), gestor));
    var codigo = Texto(usuario, "COD_VENDEDOR");
    foreach (var v in Copia(verificacionesRecibidas).Where(v => codigo != "" && Igual(Texto(v, "COD_PERSONA_AGE"), codigo)))
    {
        var fecha = LeerFecha(Texto(v, "FECHA"), FormatosFechaHora);
        if (fecha == null || fecha < inicio || fecha >= antesDe)
        {
            continue;
        }
        var verificacion = verificaciones.FirstOrDefault(x => Igual(Texto(x, "COD_CLIENTEH"), Texto(v, "COD_PERSONA")));
        filas.Add(new Realizada(
            0,
            Texto(verificacion, "NOMBRE"),
            "VERIF. CAMPO",
            Texto(v, "OBSERVACIONES"),
            fecha.Value,
            null,
            0,
            (float)Numero(v, "LATITUD_VER"),
            (float)Numero(v, "LONGITUD_VER"),
            fecha.Value,
            0,
            Texto(usuario, "USUARIO_ORACLE"),
            Texto(verificacion, "COD_COMPROBANTE")));
    }

    return Results.Ok(filas.OrderBy(f => f.FECHA_ADICION).Select((f, i) => f with { SECUENCIA = i + 1 }).ToList());
});

// Pin icons for the map: chld is "{text}|{fill hex}|{text hex}", as the old chart service took it.
app.MapGet("/chart", (string? chst, string? chld) =>
{
    if (chst != "d_map_pin_letter")
    {
        return Results.BadRequest("Solo chst=d_map_pin_letter");
    }
    var partes = (chld ?? "").Split('|');
    var relleno = Color(partes.ElementAtOrDefault(1), new byte[] { 0xfe, 0x72, 0x69 });
    var tinta = Color(partes.ElementAtOrDefault(2), new byte[] { 0, 0, 0 });
    return Results.File(Pin(partes[0], relleno, tinta), "image/png");
});

app.Run();

List<JsonObject> Leer(string archivo)
{
    var ruta = Path.Combine(carpeta, archivo);
    var filas = JsonNode.Parse(File.ReadAllText(ruta))!.AsArray().Select(f => f!.AsObject()).ToList();
    foreach (var fila in filas)
    {
        // Reading the count fills the object now, so that requests only ever read it.
        _ = fila.Count;
    }
    return filas;
}

List<JsonObject> DelGestor(List<JsonObject> filas, string gestor)
{
    return filas.Where(f => Igual(Texto(f, "GESTOR"), gestor)).ToList();
}

List<JsonObject> Copia(List<JsonObject> recibidas)
{
    lock (candado)
    {
        return recibidas.ToList();
    }
}

IResult Guardar(List<JsonObject> recibidas, JsonObject fila, string ruta, string campo)
{
    if (Texto(fila, campo) == "")
    {
        return Results.BadRequest("Falta " + campo);
    }
    int numero;
    lock (candado)
    {
        recibidas.Add(fila);
        numero = recibidas.Count;
    }
    return Results.Created("/api/" + ruta + "/" + numero, fila);
}

IResult Zip(IEnumerable<string> claves, string nombre)
{
    var buscadas = claves.Where(c => c != "").Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    var memoria = new MemoryStream();
    using (var zip = new ZipArchive(memoria, ZipArchiveMode.Create, true))
    {
        if (Directory.Exists(carpetaImagenes))
        {
            foreach (var ruta in Directory.GetFiles(carpetaImagenes).OrderBy(r => r, StringComparer.Ordinal))
            {
                var archivo = Path.GetFileName(ruta);
                if (buscadas.Any(c => archivo.Contains(c, StringComparison.OrdinalIgnoreCase)))
                {
                    zip.CreateEntryFromFile(ruta, archivo);
                }
            }
        }
    }
    return Results.File(memoria.ToArray(), "application/zip", nombre + ".zip");
}

static string SoloLoopback(string? urls)
{
    // Whatever host --urls names, the server listens on 127.0.0.1 only, on the ports it gives.
    var puertos = (urls ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(u => u.TrimEnd('/'))
        .Select(u => u.Substring(u.LastIndexOf(':') + 1))
        .Where(p => int.TryParse(p, out _))
        .ToList();
    if (puertos.Count == 0)
    {
        puertos.Add("5000");
    }
    return string.Join(";", puertos.Select(p => "http://127.0.0.1:" + p));
}

static bool Igual(string a, string b)
{
    return string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
}

static string Texto(JsonObject? fila, string campo)
{
    var valor = fila?[campo];
    if (valor == null)
    {
        return "";
    }
    return valor.GetValueKind() == JsonValueKind.String ? valor.GetValue<string>() : valor.ToJsonString();
}

static decimal Numero(JsonObject fila, string campo)
{
    var valor = fila[campo];
    if (valor == null)
    {
        return 0;
    }
    if (valor.GetValueKind() == JsonValueKind.Number)
    {
        return valor.GetValue<decimal>();
    }
    return decimal.TryParse(Texto(fila, campo), NumberStyles.Float, CultureInfo.InvariantCulture, out var numero) ? numero : 0;
}

static DateTime? LeerFecha(string texto, params string[] formatos)
{
    return DateTime.TryParseExact(texto.Trim(), formatos, CultureInfo.InvariantCulture, DateTimeStyles.None, out var fecha) ? fecha : null;
}

static byte[] Color(string? hex, byte[] predeterminado)
{
    if (hex != null && hex.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var valor))
    {
        return new[] { (byte)(valor >> 16), (byte)(valor >> 8), (byte)valor };
    }
    return predeterminado;
}

static byte[] Pin(string texto, byte[] relleno, byte[] tinta)
{
    // A 21x34 pin: a round head over a point, filled, with a border and the digits in the ink colour.
    const int ancho = 21;
    const int alto = 34;
    var pixeles = new byte[ancho * alto * 4];
    bool Dentro(int x, int y)
    {
        if (x < 0 || y < 0 || x >= ancho || y >= alto)
        {
            return false;
        }
        double px = x + 0.5, py = y + 0.5, cx = 10.5, cy = 10.5, radio = 9.7;
        if ((px - cx) * (px - cx) + (py - cy) * (py - cy) <= radio * radio)
        {
            return true;
        }
        return py >= cy && Math.Abs(px - cx) <= radio * (alto - py) / (alto - cy);
    }
    void Pintar(int x, int y, byte[] color)
    {
        var i = (y * ancho + x) * 4;
        pixeles[i] = color[0];
        pixeles[i + 1] = color[1];
        pixeles[i + 2] = color[2];
        pixeles[i + 3] = 255;
    }
    for (var y = 0; y < alto; y++)
    {
        for (var x = 0; x < ancho; x++)
        {
            if (!Dentro(x, y))
            {
                continue;
            }
            var borde = !Dentro(x - 1, y) || !Dentro(x + 1, y) || !Dentro(x, y - 1) || !Dentro(x, y + 1);
            Pintar(x, y, borde ? tinta : relleno);
        }
    }

    // Digits from a 3x5 font in the middle of the head, a single one twice as big.
    var digitos = new string(texto.Where(char.IsAsciiDigit).Take(4).ToArray());
    var escala = digitos.Length == 1 ? 2 : 1;
    var izquierda = (ancho - (digitos.Length * 4 - 1) * escala) / 2;
    var arriba = (ancho - 5 * escala) / 2;
    for (var d = 0; d < digitos.Length; d++)
    {
        var forma = Fuente[digitos[d] - '0'];
        for (var bit = 0; bit < 15; bit++)
        {
            if (forma[bit] != '1')
            {
                continue;
            }
            for (var dy = 0; dy < escala; dy++)
            {
                for (var dx = 0; dx < escala; dx++)
                {
                    Pintar(izquierda + (d * 4 + bit % 3) * escala + dx, arriba + bit / 3 * escala + dy, tinta);
                }
            }
        }
    }
    return Png(ancho, alto, pixeles);
}

static byte[] Png(int ancho, int alto, byte[] rgba)
{
    var comprimido = new MemoryStream();
    using (var zlib = new ZLibStream(comprimido, CompressionLevel.Optimal, true))
    {
        for (var y = 0; y < alto; y++)
        {
            // Filter type 0 (none) before each row.
            zlib.WriteByte(0);
            zlib.Write(rgba, y * ancho * 4, ancho * 4);
        }
    }
    var cabecera = new byte[13];
    BinaryPrimitives.WriteInt32BigEndian(cabecera.AsSpan(0), ancho);
    BinaryPrimitives.WriteInt32BigEndian(cabecera.AsSpan(4), alto);
    cabecera[8] = 8;
    cabecera[9] = 6;
    var png = new MemoryStream();
    png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
    Bloque(png, "IHDR", cabecera);
    Bloque(png, "IDAT", comprimido.ToArray());
    Bloque(png, "IEND", Array.Empty<byte>());
    return png.ToArray();
}

static void Bloque(Stream png, string tipo, byte[] datos)
{
    var cuerpo = Encoding.ASCII.GetBytes(tipo).Concat(datos).ToArray();
    var numero = new byte[4];
    BinaryPrimitives.WriteInt32BigEndian(numero, datos.Length);
    png.Write(numero);
    png.Write(cuerpo);
    BinaryPrimitives.WriteUInt32BigEndian(numero, Crc32(cuerpo));
    png.Write(numero);
}

static uint Crc32(byte[] datos)
{
    var crc = 0xFFFFFFFFu;
    foreach (var b in datos)
    {
        crc ^= b;
        for (var k = 0; k < 8; k++)
        {
            crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
        }
    }
    return ~crc;
}

record Indicador(string CODIGO_USUARIO_GESTION, float NUM_GESTIONES, float VERIFICACIONES, float VALOR_COBRADO, string TIPO, string GRUPO, string AGENCIA);

record Realizada(int SECUENCIA, string CLIENTE, string GESTION, string OBSERVACIONES, DateTime FECHA_ADICION, DateTime? FECHA_COMPROMISO_PAGO,
    float VALOR_COBRADO, float LAT, float LNG, DateTime FECHA_DISPOSITIVO, double BATERIA, string GESTOR, string CODIGO_COMPROBANTE);

partial class Program
{
    // Posted visits carry "MM/dd/yyyy HH:mm:ss"; the separators follow the phone's culture.
    static readonly string[] FormatosFechaHora = { "MM/dd/yyyy HH:mm:ss", "MM-dd-yyyy HH:mm:ss", "MM.dd.yyyy HH:mm:ss", "M/d/yyyy H:mm:ss" };

    // A promised payment date is "dd/MM/yyyy", or empty when there is none.
    static readonly string[] FormatosFecha = { "dd/MM/yyyy", "dd-MM-yyyy", "dd.MM.yyyy" };

    static readonly string[] Fuente =
    {
        "111101101101111", "010110010010111", "111001111100111", "111001111001111", "101101111001001",
        "111100111001111", "111100111101111", "111001001001001", "111101111101111", "111101111001111",
    };
}
