// Stand-in for COM activation by ProgID, which Mono lacks (Type.GetTypeFromProgID throws there).
// Inside the namespace jalvoza.lanrera it shadows System.Type, so TestACE12, TestExcel and
// SplitTable2 find the app's own class that carries the matching [ProgId]; compiled off Windows only.
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace jalvoza.lanrera
{
    static class Type
    {
        public static System.Type GetTypeFromProgID(string progID) =>
            typeof(Type).Assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == progID);
    }
}
