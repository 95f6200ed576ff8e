/*
 * SQLite row keyed by CODIGO_USUARIO_GESTION. NUM_GESTIONES, VERIFICACIONES and VALOR_COBRADO are
 * float, so they keep only about seven significant digits.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;

namespace VelroTia.Models
{
    public class IndicadoresModel
    {
        [PrimaryKey]
        public string CODIGO_USUARIO_GESTION { get; set; }
        public float NUM_GESTIONES { get; set; }
        public float VERIFICACIONES { get; set; }
        public float VALOR_COBRADO { get; set; }
        public string TIPO { get; set; }
        public string GRUPO { get; set; }
        public string AGENCIA { get; set; }
    }
}
