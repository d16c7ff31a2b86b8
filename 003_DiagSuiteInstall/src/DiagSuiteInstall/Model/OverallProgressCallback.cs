namespace DiagSuiteInstall.Model
{
    public delegate void OverallProgressCallback(double? progress);
}
