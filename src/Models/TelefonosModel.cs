/*
 * SQLite row keyed by the phone number itself, with NotNull constraints on several columns and
 * dates kept as text.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;

namespace VelroTia.Models
{
    public class TelefonosModel 
    {
        /// <summary>
        /// Because the number is the key, one number can belong to only one row, whatever the
        /// client.
        /// </summary>
        [PrimaryKey]
        public string NUMERO_TELEFONO { get; set; }
        /// <summary>
        /// With NotNull, inserting this row while COD_CLIENTE is null is rejected by the table
        /// constraint.
        /// </summary>
        [NotNull]
        public string COD_CLIENTE { get; set; }
        [NotNull]
        public int EMPRESA { get; set; }
        [NotNull]
        public string DESCRIPCION { get; set; }        
        public string FECHA_ULT_LLAMADA { get; set; }
        public int TCT_CODIGO_TIPO_CONTACTO { get; set; }
        public int TCT_CODIGO_EMPRESA { get; set; }
        [NotNull]
        public string ADICIONADO_POR { get; set; }
        /// <summary>
        /// The date columns here are stored as text, not DateTime, so they are never parsed as
        /// dates by the model.
        /// </summary>
        [NotNull]
        public string FECHA_ADICION { get; set; }
        public string MODIFICADO_POR { get; set; }
        public string NOMBRE_TABLA_ORIGEN { get; set; }
        public string NOMBRE_CAMPO_ORIGEN { get; set; }
        public string COD_GARANTE { get; set; }
        public string ESTADO { get; set; }
        public string ES_PRINCIPAL { get; set; }
        public string SINCRONIZADA { get; set; }
    }
}
