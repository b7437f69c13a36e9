namespace Peltafen.Compliance.People.Domiciles
{
    /// <summary>
    /// The address of an entity as an alert shows it.
    /// </summary>
    public class Domicile
    {
        public DireccionIn Direccion { get; set; }

        public long EntityId { get; set; }
    }

    public class DireccionIn
    {
        public string CalleNumero { get; set; }

        public string Colonia { get; set; }

        public string Pais { get; set; }

        public string Estado { get; set; }

        public string Municipio { get; set; }

        public int CP { get; set; }
    }
}
