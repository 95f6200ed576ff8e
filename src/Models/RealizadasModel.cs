/*
 * SQLite row with an auto-incremented SECUENCIA key, which sqlite-net writes back into the object
 * after an insert.
 */
using SQLite;
using System;
using System.Diagnostics.CodeAnalysis;

namespace VelroTia.Models
{
    public class RealizadasModel
    {
        [PrimaryKey, AutoIncrement]
        public int SECUENCIA { get; set; }
        public string CLIENTE { get; set; }
        public string GESTION { get; set; }
        public string OBSERVACIONES { get; set; }
        public DateTime FECHA_ADICION { get; set; }
        /// <summary>
        /// Nullable, so a row may have no value here; it is stored as NULL, unlike the DateTime
        /// columns, which always hold a value.
        /// </summary>
        public DateTime? FECHA_COMPROMISO_PAGO { get; set; }
        public float VALOR_COBRADO { get; set; }
        /// <summary>
        /// Coordinates stored as float keep about seven significant digits, e.g. roughly five
        /// decimals for a two-digit latitude.
        /// </summary>
        public float LAT { get; set; }
        public float LNG { get; set; }
        public DateTime FECHA_DISPOSITIVO { get; set; }
        public double BATERIA { get; set; }
        public string GESTOR { get; set; }
        public string CODIGO_COMPROBANTE { get; set; }

    }
}
