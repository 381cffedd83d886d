// Stand-in for the host: GH_IO's chunk, kept in memory, with the calls the plug-in makes.
using System.Collections.Generic;

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetBoolean(string name, bool value);
    }

    public interface GH_IReader
    {
        bool TryGetBoolean(string name, ref bool value);
    }

    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        readonly Dictionary<string, bool> booleans = new Dictionary<string, bool>();
        public void SetBoolean(string name, bool value) { booleans[name] = value; }
        public bool TryGetBoolean(string name, ref bool value)
        {
            if (!booleans.TryGetValue(name, out bool stored)) return false;
            value = stored;
            return true;
        }
    }
}
