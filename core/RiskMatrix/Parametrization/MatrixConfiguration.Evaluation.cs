using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Peltafen.Compliance.RiskMatrix.Parametrization
{
    /// <summary>
    /// A matrix as it is evaluated is a copy of its stored configuration, with the stored row it came from as its
    /// record; a stored row is its own record.
    /// </summary>
    public partial class MatrixConfiguration
    {
        private RiskMatrixRecord _record;

        [JsonIgnore]
        public RiskMatrixRecord Record
        {
            get => _record ?? new RiskMatrixRecord { Id = Id, Configuration = this };
            set => _record = value;
        }
    }

    /// <summary>
    /// A stored matrix: its configuration, and the configuration converted for evaluation.
    /// </summary>
    public class RiskMatrixRecord
    {
        public long Id { get; set; }

        public MatrixConfiguration Configuration { get; set; }

        public MatrixConfiguration MatrixConfiguration { get; set; }

        /// <summary>
        /// Changes whenever the stored configuration does.
        /// </summary>
        public string CalculateHash()
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Configuration.ToJson())));
        }

        public void Replace(RiskMatrixRecord source)
        {
            Id = source.Id;
            Configuration = source.Configuration;
            MatrixConfiguration = source.MatrixConfiguration;
        }
    }

    public static class MatrixConfigurationExtensions
    {
        public static MatrixConfiguration ConvertToMatrixConfiguration(this string configuration)
        {
            return JsonSerializer.Deserialize<MatrixConfiguration>(configuration, JsonConversion.Options);
        }
    }
}
