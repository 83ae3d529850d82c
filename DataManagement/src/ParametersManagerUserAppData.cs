namespace DataManagement
{
    /// <summary>
    /// Provide access to operations with parameters instance
    /// </summary>
    /// <typeparam name="TParameters">parameters type</typeparam>
    public abstract class ParametersManagerUserAppData<TParameters> : ParametersManager<TParameters> where TParameters : class
    {
        /// <summary>
        /// Lets callers and tests point at any folder instead of the per-user location.
        /// </summary>
        protected ParametersManagerUserAppData(string rootPath) : base(rootPath)
        {
        }

        /// <summary>
        /// Default root is the per-user local application data folder, so settings are kept
        /// separately for each Windows user.
        /// </summary>
        protected ParametersManagerUserAppData() : base(ApplicationDataPathGetter.ExpandAppDataPath())
        { }

    }
}
