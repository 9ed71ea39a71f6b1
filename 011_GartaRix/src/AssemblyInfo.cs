using System.Reflection;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle( "IntegrationService" )]
[assembly: AssemblyDescription("GartaRix Integration Service")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Contoso Messaging")]
[assembly: AssemblyProduct("GartaRix.IM")]
[assembly: AssemblyCopyright( "Copyright 2021 by Contoso Messaging" )]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]        

// Version information for an assembly consists of the following four values:
//
//      Major.Minor.Build.Revision
//
[assembly: AssemblyVersion("2.0.37.0")]
[assembly: AssemblyFileVersion("2.0.37")]

[assembly: ComVisible( false )]
