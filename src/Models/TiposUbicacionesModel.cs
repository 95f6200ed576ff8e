/*
 * SQLite lookup row keyed by an integer CODIGO that is not auto-incremented, so the value must be
 * set before insert.
 */
using System.Diagnostics.CodeAnalysis;
using SQLite;
using Xamarin.Forms.Internals;

namespace VelroTia.Models
{
    [Preserve(AllMembers = true)]
    public class TiposUbicacionesModel
    {
        [PrimaryKey]
        public int CODIGO { get; set; }
        public string NOMBRE { get; set; }
        public string GEORREFERENCIA { get; set; }
    }
}
