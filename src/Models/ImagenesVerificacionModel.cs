/*
 * SQLite row linking ubicacionImagen to a cod_persona. The key secuencia is auto-incremented, and
 * cod_persona is indexed for lookups.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Internals;

namespace VelroTia.Models
{
    [Preserve(AllMembers = true)]
    public class ImagenesVerificacionModel
    {
        [PrimaryKey, AutoIncrement]
        public int secuencia { get; set; }

        [Indexed]
        public string cod_persona { get; set; }
        public string ubicacionImagen { get; set; }
        public string sincronizado { get; set; }
    }
}
