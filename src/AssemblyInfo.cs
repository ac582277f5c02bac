using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
#if NET20
[assembly: AllowPartiallyTrustedCallers]
#endif
[assembly: NeutralResourcesLanguage("en")]
#if PVAR || MAIN || ST || R2N42 || R2N43 || R3N44 
[assembly: AssemblyKeyFile(@"..\..\Keys\DRAVEVIO.Robotics.Processes.Production.Manager-Release-v20.snk")]
#else
[assembly: AssemblyKeyFile(@"..\..\Keys\DRAVEVIO.Robotics.Processes.Production.Manager-Release-v20.snk")]
#endif
#if DEBUG
[assembly: AssemblyDescription("Debug Assembly")]
#else
[assembly: AssemblyDescription("PackSolution English Release Assembly")]
#endif
[assembly: AssemblyVersion("6.4.1027.0")]
[assembly: AssemblyCompany("DRAVEVIO")]
