/*
 * SQLite lookup row keyed by the string CODIGO, with NOMBRE and ACTIVO stored as text.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Internals;

namespace VelroTia.Models
{
    [Preserve(AllMembers = true)]
    public class TiposGestionesModel
    {
        [PrimaryKey]
        public string CODIGO { get; set; }
        public string NOMBRE { get; set; }
        public string ACTIVO { get; set; }
    }
}
