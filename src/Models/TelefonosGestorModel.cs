/*
 * SQLite row with an auto-incremented COD_TELEFONO key, holding a number, a client code, a
 * description and GESTOR.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;

namespace VelroTia.Models
{
    public class TelefonosGestorModel
    {
        [PrimaryKey, AutoIncrement]
        public int COD_TELEFONO { get; set; }
        public string NUMERO_TELEFONO { get; set; }
        public string COD_CLIENTE { get; set; }
        public string DESCRIPCION { get; set; }
        public string GESTOR { get; set; }

    }
}
