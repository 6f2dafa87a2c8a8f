namespace Privobex.Licensing
{
    /// <summary>
    /// Provides identification codes that are defined in the License key and referenced by the IL modules.
    /// </summary>
    public static class ProductCodes
    {
        /// <summary>
        /// Values must stay in step with the product codes stored in license keys.
        /// </summary>
        public const int BuildMaster = 0;
        public const int ProGet = 1;
    }
}
