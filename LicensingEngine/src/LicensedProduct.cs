namespace LicensingEngine
{
    /// <summary>
    /// Product license is assigned to
    /// </summary>
    public class LicensedProduct
    {
        /// <summary>
        /// Holds the same three values as ProductContainer, under different names.
        /// </summary>
        public string ProductName { get; set; }

        public string ProductNameAlias { get; set; }

        public int ProductId { get; set; }
    }
}
