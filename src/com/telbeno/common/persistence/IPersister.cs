/*
 * Stores named string values, loads them with a fallback default, and lists, removes or clears
 * them.
 */
namespace com.telbeno.common.persistence
{
    public interface IPersister
    {
        void save(string name, string value);
        string load(string name, string defaultValue);
        void remove(string name);
        bool hasKey(string name);
        string[] list();
        void clear();
    }
}
