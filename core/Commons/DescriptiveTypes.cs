/*
 * Holds string constants used as descriptive table keys, descriptive type name keys and a fixed
 * country name. Each value equals its constant's name, except the country name, which carries an
 * accented letter.
 */
namespace Peltafen.Compliance.Commons
{
    /// <summary>
    /// Names of descriptive tables (the PartitionKey of their entries).
    /// </summary>
    public static class DescriptiveTypes
    {
        public const string OrigenClientes = "OrigenClientes";

        public const string CanalesDistribucion = "CanalesDistribucion";

        public const string CapaciadadOJurisdiccion = "CapaciadadOJurisdiccion";
    }

    /// <summary>
    /// A key set separate from DescriptiveTypes; each value matches its constant name.
    /// </summary>
    public static class DescriptiveTypeNameKeys
    {
        public const string Sexo = "Sexo";

        public const string EstadoCivil = "EstadoCivil";

        public const string Pais = "Pais";

        public const string Departamentos = "Departamentos";

        public const string Provincia = "Provincia";

        public const string Distrito = "Distrito";
    }

    public static class LocalizationConst
    {
        /// <summary>
        /// Contains the accented "ú", so a match against this value needs the same accented
        /// spelling.
        /// </summary>
        public const string OwnCountryName = "Perú";
    }
}
