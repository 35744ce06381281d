/// <summary>Photon-client's interal logging level, Info being the most verbose level and Error the least.</summary>
public enum PhotonLogLevel
{
    /// <summary>Show only errors. Minimal output. Note: Some might be "runtime errors" which you have to expect.</summary>
    ErrorsOnly,

    /// <summary>Logs some of the workflow, calls and results.</summary>
    Informational,

    /// <summary>Every available log call gets into the console/log. Only use for debugging.</summary>
    Full,
}
