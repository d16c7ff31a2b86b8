namespace DiagSuiteInstall.Enums
{
    public enum InstallGuiState
    {
        SelectingInstallType,
        ShowingServerInstallOptions,
        Executing
    }
}
