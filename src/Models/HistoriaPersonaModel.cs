/*
 * Defines the SQLite-net row for a verificacion record, which the view models post to the server
 * together with the photos found by COD_PERSONA.
 */
using SQLite;
using Xamarin.Forms.Internals;

namespace VelroTia.Models
{
    [Preserve(AllMembers = true)]
    public class HistoriaPersonaModel
    {
        public string COD_PERSONA { get; set; }

        public string COD_TIPO_PERSONA { get; set; }

        /// <summary>
        /// COD_HISTORIA auto-increments: a row inserted with 0 gets the next key from SQLite, and
        /// SQLite-net writes that key back into the object.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int COD_HISTORIA { get; set; }

        public int EMPRESA { get; set; }

        public string TIPO_AREA { get; set; }

        public string SOLICITUD { get; set; }

        public string COD_TIPO_PERSONA_AGE { get; set; }

        public string COD_PERSONA_AGE { get; set; }

        public string FECHA { get; set; }

        public int CALIFICACION { get; set; }

        public int TIPO_CONTACTO { get; set; }

        public string OBSERVACIONES { get; set; }

        public double LATITUD_VER { get; set; }

        public double LONGITUD_VER { get; set; }
        public string SINCRONIZADO { get; set; }
    }
}
