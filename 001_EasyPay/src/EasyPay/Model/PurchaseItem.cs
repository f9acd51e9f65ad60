namespace EasyPay.Model
{
    public class PurchaseItem
    {
        public string Name{ get; set; }

        private string displayPrice;
        /// <summary>
        /// Falls back to Price when the stored value is null, empty or whitespace.
        /// </summary>
        public string DisplayPrice 
        { 
            get
            {
                if (string.IsNullOrWhiteSpace(displayPrice))
                {
                    return Price;
                }
                return displayPrice;
            }
            set
            {
                displayPrice = value;
            }
        }

        public string Price { get; set; }

        /// <summary>
        /// Plain string comparison. A blank DisplayPrice is never a discount, while "9.9" against
        /// "9.90" counts as one.
        /// </summary>
        public bool IsDiscounted => DisplayPrice != Price;

        public string StoreID{ get; set; }

        public bool IsRecommand{ get; set; }

        public int? VIPType { get; set; }
    }
}
