/*
 * SQLite row keyed by USUARIO_ORACLE, with COD_VENDEDOR and TIPO stored as text.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Internals;

namespace VelroTia.Models
{
    [Preserve(AllMembers = true)]
    public class UsersModel
    {
        [PrimaryKey]
        public string USUARIO_ORACLE { get; set; }
        public string COD_VENDEDOR { get; set; }
        public string TIPO { get; set; }
    }
}
