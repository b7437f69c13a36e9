/*
 * A log entry built by chaining calls. OfType sets the entity type and id, then From, With and
 * WithDiagnostics fill the rest and return the same object, e.g. LoggingDto.OfType("Client",
 * 42).From("Import").With("done"). The setters are private, so these calls are the only way to set
 * values.
 */
namespace Peltafen.Compliance.Logging.Dto
{
    /// <summary>
    /// A business log line about an entity of a type, built fluently.
    /// </summary>
    public class LoggingDto
    {
        public string Type { get; private set; }

        public long EntityId { get; private set; }

        public string Origin { get; private set; }

        public string Message { get; private set; }

        public BusinessDiagnostic Diagnostics { get; private set; }

        public static LoggingDto OfType(string type, long entityId)
        {
            return new LoggingDto { Type = type, EntityId = entityId };
        }

        public LoggingDto From(string origin)
        {
            Origin = origin;
            return this;
        }

        public LoggingDto With(string message)
        {
            Message = message;
            return this;
        }

        public LoggingDto WithDiagnostics(BusinessDiagnostic diagnostics)
        {
            Diagnostics = diagnostics;
            return this;
        }
    }

    /// <summary>
    /// Has no members of its own. LogService stores it as JSON.
    /// </summary>
    public class BusinessDiagnostic
    {
    }
}
