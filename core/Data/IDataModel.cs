/*
 * Lets callers read any property value of a model by its name, untyped.
 */
namespace Peltafen.Compliance.Data
{
    public interface IDataModel
    {
        object GetValue(string propertyName);
    }
}
