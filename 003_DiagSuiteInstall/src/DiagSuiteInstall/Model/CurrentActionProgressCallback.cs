namespace DiagSuiteInstall.Model
{
    public delegate void CurrentActionProgressCallback(string actionName, double? progress);
}
