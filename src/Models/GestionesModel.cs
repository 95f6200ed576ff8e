/*
 * Defines the SQLite-net row for a gestion record, which SincronizaViewModel posts to the server
 * and then marks as sent by passing its CODIGO_COMPROBANTE.
 */
using SQLite;
using Xamarin.Forms.Internals;

namespace VelroTia.Models
{
    [Preserve(AllMembers = true)]
    public class GestionesModel
    {
        /// <summary>
        /// SECUENCIA is the primary key without AutoIncrement, so callers must give each row a
        /// distinct number; rows left at the default 0 would collide.
        /// </summary>
        [PrimaryKey]
        public int SECUENCIA { get; set; }
        /// <summary>
        /// The index serves lookups by this value, which is what GestionSincronizada receives when
        /// a row is marked as sent, rather than the SECUENCIA key.
        /// </summary>
        [Indexed]
        public string CODIGO_COMPROBANTE { get; set; }

        public string TIPO_COMPROBANTE { get; set; }

        public int CODIGO_EMPRESA { get; set; }

        public string CODIGO_TIPO_GESTION { get; set; }

        public string CODIGO_AREA { get; set; }

        public string CODIGO_TIPO_PERSONA { get; set; }

        public string CODIGO_PERSONA { get; set; }

        public string TIPO_MAYOR_DETALLE { get; set; }

        public string FECHA_COMPROMISO_PAGO { get; set; }

        public string OBSERVACIONES { get; set; }

        public string ADICIONADO_POR { get; set; }

        public string FECHA_ADICION { get; set; }

        public int ES_CLIENTE_UBICADO { get; set; }

        public string CODIGO_USUARIO_GESTION { get; set; }

        public string FECHA_TRANSACCION { get; set; }

        /// <summary>
        /// Two coordinate pairs coexist: Latitud/Longitud as double here and
        /// LATITUD_GES/LONGITUD_GES as decimal further down.
        /// </summary>
        public double Latitud { get; set; }

        public double Longitud { get; set; }

        public string Sincronizado { get; set; }

        public decimal VALOR_COBRADO { get; set; }
        public decimal LATITUD_GES { get; set; }
        public decimal LONGITUD_GES { get; set; }
        public string CONTACTO_GES { get; set; }
        public string PORC_BATERIA_GES { get; set; }
    }
}
