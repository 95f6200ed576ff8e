/*
 * Maps a SQLite table through sqlite-net attributes, one row per FACTURA value. The columns are
 * mostly text, with decimal amount columns and a single DateTime. Preserve(AllMembers) keeps every
 * property from being stripped by the Xamarin linker, so sqlite-net can still find the properties
 * it needs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using SQLite;
using Xamarin.Forms.Internals;

namespace VelroTia.Models
{
    [Preserve(AllMembers = true)]
    public class HojaModel
    {
        /// <summary>
        /// String primary key: inserting a second row with the same FACTURA breaks the key
        /// constraint, unless the row is written as a replace.
        /// </summary>
        [PrimaryKey]
        public string FACTURA { get; set; }
        public string COD_PERSONA { get; set; }
        public string CLIENTE { get; set; }
        public string ESTADO_CIVIL { get; set; } 
        public string TRAMO { get; set; }
        /// <summary>
        /// The installment and amount columns from here through TOTAL_PAGAR_LIQ are decimal, so
        /// they cannot hold null; a missing value reads as 0.
        /// </summary>
        public decimal CUOTAS_PAGADAS { get; set; }
        public decimal CUOTAS_PENDIENTES { get; set; }
        /// <summary>
        /// The only DateTime column: it is stored and compared as a date, while FECHA_ULTIMO_PAGO
        /// below stays plain text.
        /// </summary>
        public DateTime FECHA_VENCIMIENTO { get; set; }
        /// <summary>
        /// Kept as a string, so ordering or comparing by this column works on the text and not on
        /// dates.
        /// </summary>
        public string FECHA_ULTIMO_PAGO { get; set; }
        public decimal VALOR_CUOTA { get; set; }
        public decimal IMORA { get; set; }
        public decimal GCOBRANZA { get; set; }
        public decimal VALOR_CUOTA_VENCIDO { get; set; }
        public decimal CUOTA_VENCIDA { get; set; }
        public decimal SALDO_CAPITAL_LIQ { get; set; }
        public decimal TOTAL_PAGAR_LIQ { get; set; }
        public string DIRECCION_CREDITO { get; set; }
        public string DIRECCION_ACTUAL { get; set; }
        public string OCU_LABORAL { get; set; }
        public string EMPRESA_TRABAJOH { get; set; }
        public string ANTIGUEDAD { get; set; }
        public string CARGO { get; set; }
        public string NOMBRE_JEFE { get; set; }
        public decimal INGRESOS { get; set; }
        public string TELEFONO_EMPRESA { get; set; }
        public string CELULAR_JEFE { get; set; }
        public string DIRECCION_EMPRESA { get; set; }
        public string REFERENCIA_UBICACION_EMPRESA { get; set; }
        public string VIVIENDA { get; set; }
        public string NOMBRE_DUENO_CASA { get; set; }
        public string TIPO_CONSTRUCCION { get; set; }
        public string CEDULA_CONYUGE { get; set; }
        public string NOMBRE_CONYUGUE { get; set; }
        public string TELEFONO_CONYUGEH { get; set; }
        public string ACTIVIDAD_CON { get; set; }
        public string TRABAJO_CON { get; set; }
        public string ANTIGUEDAD_CON { get; set; }
        public string NOMBRE_JEFE_CONYUGE { get; set; }
        public string CELULAR_JEFE_CONYUGE { get; set; }
        public string TELEFONO_LABORA_CONYUGE { get; set; }
        public string DIRECCION_LABORAL_CONYUG { get; set; }
        /// <summary>
        /// The string columns from here to the end have no NotNull or Indexed attributes, so they
        /// accept null and are not indexed for lookups.
        /// </summary>
        public string COMENTARIOS_VERIFICACION { get; set; }
        public string ZONA { get; set; }
        public string GESTOR { get; set; }
        public string TIPO { get; set; }
        public string GESTIONADO { get; set; }
        public string TLF_CLI { get; set; }


    }
}
