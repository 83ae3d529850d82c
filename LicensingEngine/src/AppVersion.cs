namespace LicensingEngine
{
    /// <summary>
    /// AppVersion version data derived from server response
    /// </summary>
    public class AppVersion
    {
        /// <summary>
        /// Setters are protected, so outside code sets both values only through the constructor.
        /// </summary>
        public long Code { get; protected set; }

        public string Name { get; protected set; }

        public AppVersion(long code, string name)
        {
            this.Code = code;
            this.Name = name;
        }
    }
}
