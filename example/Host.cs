// Does the CAD host's part: creates the subassembly class by name and calls its four entry points.
using System;
using System.IO;
using System.Reflection;

class Host
{
    static void Main()
    {
        string folder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        Assembly subassembly = Assembly.LoadFrom(Path.Combine(folder, "Subassembly.dll"));
        Type type = subassembly.GetType("Subassembly.RAD_StationTracks", true);
        object instance = Activator.CreateInstance(type);
        foreach (string name in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            type.GetMethod(name).Invoke(instance, null);
    }
}
