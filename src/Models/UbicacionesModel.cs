/*
 * SQLite row with an auto-incremented SECUENCIA key; LATITUD and LONGITUD are stored as strings,
 * so they must be parsed before any numeric use.
 */
using System.Diagnostics.CodeAnalysis;
using SQLite;
using Xamarin.Forms.Internals;

namespace VelroTia.Models
{
    [Preserve(AllMembers = true)]
    public class UbicacionesModel
    {
        [PrimaryKey, AutoIncrement]
        public int SECUENCIA { get; set; }
        public string CLIENTE { get; set; }
        public string LATITUD { get; set; }
        public string LONGITUD { get; set; }
        public string TIPO { get; set; }
        public string GESTOR { get; set; }
    }
}
