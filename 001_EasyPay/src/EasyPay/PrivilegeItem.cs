/*
 * Models VIP price options and an order result. PrivilegeItem sorts in descending order: higher
 * VIPType comes first, with null counted as 0, and then higher DigitalPrice. The Price string
 * plays no part in the order.
 */
using System;

namespace EasyPay
{
    /// <summary>
    /// VIP 价格项，排序时永久（VIPType 大）在前，同类型价高在前
    /// </summary>
    public class PrivilegeItem : IComparable<PrivilegeItem>, IComparable
    {
        public string Key { get; set; }

        public string Price { get; set; }

        public double DigitalPrice { get; set; }

        public string Title { get; set; }

        public int? VIPType { get; set; }

        public string Unit { get; set; }

        public int CompareTo(PrivilegeItem other)
        {
            if (other == null)
            {
                // A null other sorts after this item.
                return -1;
            }
            // The operands are swapped to get descending order. With VIPType 2 against 1 this
            // gives -1, so the type-2 item comes first. Equal types fall through to price, so 30
            // sorts before 12.
            int byType = other.VIPType.GetValueOrDefault().CompareTo(VIPType.GetValueOrDefault());
            return byType != 0 ? byType : other.DigitalPrice.CompareTo(DigitalPrice);
        }

        public int CompareTo(object obj)
        {
            // An object of any other type becomes null and so sorts after this item.
            return CompareTo(obj as PrivilegeItem);
        }
    }

    /// <summary>
    /// 下单结果：SuccessMessage 为二维码内容
    /// </summary>
    public class PayResult
    {
        public bool IsSuccess { get; set; }

        public UserAccountType UserAccountType { get; set; }

        public string SuccessMessage { get; set; }

        public string PurchaseOrder { get; set; }
    }
}
