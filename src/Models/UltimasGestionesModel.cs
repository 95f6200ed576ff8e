/*
 * SQLite row with an auto-incremented secuencia key, so several rows can share one FACTURA.
 */
using SQLite;
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Internals;

namespace VelroTia.Models
{
    [Preserve(AllMembers = true)]
    public class UltimasGestionesModel
    {
        [PrimaryKey, AutoIncrement]
        public int secuencia { get; set; }

        /// <summary>
        /// Indexed so that looking up rows by FACTURA does not scan the whole table.
        /// </summary>
        [Indexed]
        public string FACTURA { get; set; }
        public DateTime FECHA_GESTION { get; set; }
        public string OBSERVACIONES { get; set; }
        public string TIPO_GESTION { get; set; }
        public string CLIENTE { get; set; }
        public string COBRADOR { get; set; }
        public string GESTOR { get; set; }
    }
}
