/*
 * Maps a SQLite table through sqlite-net, one row per CODIGOUNI value. It holds a client's
 * personal, housing, work and spouse data together with amount columns. Preserve(AllMembers) keeps
 * every property from being removed by the Xamarin linker, so the properties stay visible to
 * sqlite-net.
 */
using System.Diagnostics.CodeAnalysis;
using SQLite;
using Xamarin.Forms.Internals;

namespace VelroTia.Models
{
    [Preserve(AllMembers = true)]
    public class VerificacionesModel
    {
        /// <summary>
        /// String primary key: writing a second row with the same CODIGOUNI breaks the key
        /// constraint, unless the row is written as a replace.
        /// </summary>
        [PrimaryKey]
        public string CODIGOUNI { get; set; }
        public string COD_COMPROBANTE { get; set; }
        public string TIPO_COMPROBANTE { get; set; }
        /// <summary>
        /// EMPRESA, NUMERO_DEPENDIENTES and NUM_CUOTAS are int, so they cannot hold null; a missing
        /// value reads as 0.
        /// </summary>
        public int EMPRESA { get; set; }
        public string TIPO { get; set; }
        public string COD_CLIENTEH { get; set; }
        /// <summary>
        /// NOMBRE is indexed, so searching or sorting by it does not need a full table scan; the
        /// index does not make names unique.
        /// </summary>
        [Indexed]
        public string NOMBRE { get; set; }
        public string ESTADO_CIVIL { get; set; }
        public int NUMERO_DEPENDIENTES { get; set; }
        public string TELEFONO { get; set; }
        public string SEGMENTACION { get; set; }
        public string SCORE { get; set; }
        /// <summary>
        /// ENTRADA, VALOR, CUOTA and INGRESOS are float, keeping about seven significant digits, so
        /// an amount such as 12345.678 may lose its last decimal.
        /// </summary>
        public float ENTRADA { get; set; }
        public float VALOR { get; set; }
        public float CUOTA { get; set; }
        public int NUM_CUOTAS { get; set; }
        public string PRODUCTO { get; set; }
        public string CEDULA_CONYUGEH { get; set; }
        public string NOMBRE_CONYUGUE { get; set; }
        public string TELEFONO_CONYUGEH { get; set; }
        public string DIRECCION_CALLEH { get; set; }
        public string TIPO_VIVIENDA { get; set; }
        public string NOMBRE_DUENO_CASA { get; set; }
        public string REFERENCIA_UBICACION { get; set; }
        public string FONO_DUENO_CASA { get; set; }
        public string TIPO_CONSTRUCCION { get; set; }
        public string OCL { get; set; }
        public string EMPRESA_TRABAJOH { get; set; }
        public string ANTIGUEDAD { get; set; }
        public string CARGO_EMPRESAH { get; set; }
        public string NOMBRE_JEFE { get; set; }
        public float INGRESOS { get; set; }
        public string TELEFONO_EMPRESA { get; set; }
        public string CELULAR_JEFE { get; set; }
        public string DIRECCION_EMPRESA { get; set; }
        public string REFERENCIA_UBICACION_EMPRESA { get; set; }
        public string OCL_CONYUGUE { get; set; }
        public string EMPRESA_CONYUGEH { get; set; }
        public string ANTIGUEDAD_CYG { get; set; }
        public string NOMBRE_JEFE_CONYUGE { get; set; }
        public string TELEFONO_LABORA_CONYUGE { get; set; }
        public string CELULAR_JEFE_CONYUGE { get; set; }
        public string DIRECCION_LABORAL_CONYUG { get; set; }
        public string GESTOR { get; set; }
        /// <summary>
        /// Stored as text with no constraint, so any string, or null, can be written here.
        /// </summary>
        public string SINCRONIZADO { get; set; }

    }
}
