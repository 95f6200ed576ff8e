/*
 * Maps one SQLite-net table row keyed by the CODUN text, mixing int, double, DateTime and Boolean
 * columns, with SINCRONIZADO kept as text.
 */
using SQLite;
using System;

namespace VelroTia.Models
{
    public class CuotasModel
    {
        /// <summary>
        /// CODUN is a string primary key, so the database never generates it and every row needs
        /// its own distinct value.
        /// </summary>
        [PrimaryKey]
        public string CODUN { get; set; }

        public int EMPRESA { get; set; }

        public string  TIPO_COMPROBANTE { get; set; }

        public string COD_COMPROBANTE { get; set; }

        public int SECUENCIA { get; set; }

        public DateTime VENCIMIENTO { get; set; }

        public double VALOR { get; set; }

        public double SALDO { get; set; }
        public int ESTADO { get; set; }
        public string SINCRONIZADO { get; set; }

        public Boolean DIF { get; set; }
        public string COD_TIPO_PERSONA { get; set; }
        public string COD_FORMA_PAGO { get; set; }
        public string COD_PERSONA { get; set; }
        public DateTime FECHA { get; set; }
        public string USUARIO_ORACLE { get; set; }
        public string EMAIL { get; set; }
        public string CELULAR { get; set; }
    }
}
