/*
 * Base view model for VIP dialogs, supplying the bool Result and CloseAction that
 * IDialogResultable requires.
 */
using System;
using GalaSoft.MvvmLight;
using HandyControl.Tools.Extension;

namespace EasyPay.ViewModel
{
    /// <summary>
    /// VIP 相关弹窗的 ViewModel 基类
    /// </summary>
    public class VipBaseViewModel : ViewModelBase, IDialogResultable<bool>
    {
        public bool Result { get; set; }

        public Action CloseAction { get; set; }
    }
}
