namespace DBUtility
{
    /// <summary>
    /// The command line options; each one's prototype is the resource "Option_" plus its name.
    /// </summary>
    public enum DBUtilityOption
    {
        LogFile,
        Action,
        ScriptDir,
        ServerName,
        Port,
        InstanceName,
        DatabaseName,
        UserName,
        Password,
        AuthenticationType,
        DatabaseType,
        ApplicationName,
        ConnectionTimeout,
        ScriptFile,
        ErrorFile,
        OptionsFile,
        ResultFile,
        InstallerDir,
        InstallationDir,
        AppDataDir,
        BackupDir,
        ConnectionString,
        Pause,
        Verbose,
        Help
    }

    /// <summary>
    /// The actions; each one's usage text is the resource "Usage_" plus its name.
    /// </summary>
    public enum DBUtilityAction
    {
        None,
        CheckVersion,
        UpgradeSchema,
        CreateScript,
        UpgradeScript,
        UpgradePreview
    }

    /// <summary>
    /// The state of a database; the result file records its number, so the order matters.
    /// </summary>
    public enum DatabaseState
    {
        Unknown,
        Error,
        Uninitialized,
        VersionOlder,
        VersionCurrent,
        VersionNewer
    }
}
