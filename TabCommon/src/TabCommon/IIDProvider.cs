/*
 * Contract that supplies an ID string and a name string.
 */
namespace TabCommon {
    public interface IIDProvider {
        string GetID();
        string GetName();
    }
}
