// Stand-in for the DiagnosticCollection type library of the VelviVoDiagSvcs COM diagnostics server,
// which is not on this machine. Only the severity level that 018's ConnectServiceBase passes to
// DiagObjectCreate is here; without ole32 the server is never reached and diagnostics stay off.
namespace DiagnosticCollection
{
    public enum enumVelviVoDiagSeverityLevel
    {
        VIDXDIAG_SEVERITY_LUDICROUS = 0,
    }

    // The object type 002's Discover passes to DiagObjectCreate (a diagnostics object with a time
    // line). The server's value is not known here; it is never sent, the server cannot be reached.
    public enum enumDiagObjPropTypes
    {
        DOT_USE_TIMELINE = 1,
    }
}
