namespace KellermanSoftware.CheapReportsForShopify
{
    /// <summary>
    /// Helpers shared by the orders manager and the reports
    /// </summary>
    static class Common
    {
        /// <summary>
        /// The product of a Shopify line item name: the text before " - ", which starts the variant
        /// ("Mug - Large" is "Mug"); a name without a variant is the product itself.
        /// </summary>
        public static string GetProductFromLineItem(string lineItem)
        {
            if (lineItem == null)
                return null;

            int variant = lineItem.IndexOf(" - ", System.StringComparison.Ordinal);
            return variant < 0 ? lineItem : lineItem.Substring(0, variant);
        }
    }
}
