// Part of the repair of Debian's xsp4 (mono-xsp4 4.2) under Mono 6.8; built and run by make-xsp4-fixed.sh, no
// binary committed. Reads xsp4.exe with Mono.Cecil, points its type references to Mono.Security.Protocol.Tls
// (removed from Mono 6's Mono.Security) at the XspTlsShim assembly, and writes the copy. Usage: PatchXsp IN OUT
using System;
using Mono.Cecil;

class PatchXsp
{
    static int Main(string[] args)
    {
        var module = ModuleDefinition.ReadModule(args[0]);
        var shim = new AssemblyNameReference("XspTlsShim", new Version(0, 0, 0, 0));
        module.AssemblyReferences.Add(shim);
        int n = 0;
        foreach (var type in module.GetTypeReferences())
            if (type.Namespace == "Mono.Security.Protocol.Tls" && type.Scope is AssemblyNameReference scope && scope.Name == "Mono.Security")
            {
                type.Scope = shim;
                n++;
            }
        module.Write(args[1]);
        Console.WriteLine("retargeted " + n + " type references");
        return n > 0 ? 0 : 1;
    }
}
