/*
 * Immutable holder for a client version string, set once through the constructor.
 */
namespace PwLauncher.Model
{
    public class ClientVersion
    {
        public string Value { get; }

        public ClientVersion(string value)
        {
            Value = value;
        }
    }
}
