/*
 * Contract to turn any object into JSON text and back into T.
 */
namespace ELeetX.Core.Interfaces
{
    public interface IJsonConverter
    {
        string Serialize(object obj);

        T Deserialize<T>(string json);
    }
}
