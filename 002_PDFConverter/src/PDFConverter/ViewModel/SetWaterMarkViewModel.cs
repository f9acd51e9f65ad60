using GalaSoft.MvvmLight.Command;
using System;
using System.Windows;
using PDFConverter.Helper;
using System.Collections.ObjectModel;
using GoogleAnalysis.Shared;
using System.ComponentModel;
using System.Windows.Data;
using PDFConverter.Views;
using PDFConverter.LimitToast;
using PDFConverter.Models;
using NetPowAnalysis;
using EasyPay.ViewModel;

namespace PDFConverter.ViewModel
{
    /// <summary>
    /// Backs the watermark dialog. It keeps the watermark text, size and opacity, and a nine-item
    /// preview list, and passes the settings back through SureDelegate when the user confirms.
    /// </summary>
    public class SetWaterMarkViewModel : VipBaseViewModel
    {
        ObservableCollection<LimitDataModel> itemData = new ObservableCollection<LimitDataModel>();

        public RelayCommand CloseCommand { get; set; }
        public RelayCommand CancelCommand { get; set; }
        public RelayCommand TransCommand { get; set; }

        public delegate void SeleWaterMarkDelegate(PDFWaterToolModel model, ConvertTaskModel taskModel);
        public SeleWaterMarkDelegate SureDelegate { get; set; }

        public ConvertTaskModel TaskModel { get; set; }

        bool canceEdit;
        public bool CanceEdit
        {
            get { return canceEdit; }
            set
            {
                canceEdit = value;

                this.RaisePropertyChanged("CanceEdit");
            }
        }

        private string waterText;
        public string WaterText
        {
            get { return waterText; }
            set
            {
                waterText = value;
                this.RaisePropertyChanged("WaterText");
                // Every text change rebuilds the preview entries so each one shows the new text.
                this.itemData.Clear();
                this.GetListBoxSource();
            }
        }

        float slideValue;
        public float SlideValue
        {
            get { return slideValue; }
            set
            {
                slideValue = value;
                this.RaisePropertyChanged("SlideValue");

                // "{0:0}" rounds to a whole number, e.g. 0.5 gives "50", so SizeText reads "50%".
                string resultStr = string.Format("{0:0}", value * 100);

                this.SizeText = resultStr + "%";

                // Both branches work out to 12 + 4 * value, e.g. -0.5 gives 10 and 0.5 gives 14.
                // The preview font grows or shrinks around 12 as the slider moves.
                float k = 4;

                if (value < 0)
                {
                    this.SizeTextSize = 12 - k * Math.Abs(value);
                }
                else
                {
                    this.SizeTextSize = k * Math.Abs(value) + 12;
                }
            }
        }

        float sizeTextSize;
        public float SizeTextSize
        {
            get { return sizeTextSize; }
            set
            {
                sizeTextSize = value;
                this.RaisePropertyChanged("SizeTextSize");
            }
        }

        string sizeText;

        public string SizeText
        {
            get { return sizeText; }
            set { sizeText = value;
                this.RaisePropertyChanged("SizeText");
            }
        }

        float opacityslideValue;
        public float OpacityslideValue
        {
            get { return opacityslideValue; }
            set {
                opacityslideValue = value;
                this.RaisePropertyChanged("OpacityslideValue");
                // e.g. 0.5 gives "50%".
                string resultStr = string.Format("{0:0}", value * 100);

                this.OpacityText = resultStr + "%";
            }
        }

        string opacityText;

        public string OpacityText
        {
            get { return opacityText; }
            set { opacityText = value;this.RaisePropertyChanged("OpacityText"); }
        }

        ICollectionView toastViewData;

        public ICollectionView ToastViewData
        {
            get
            {
                // The view is created once over itemData. Later Clear and Add calls on itemData
                // show through it without rebinding.
                if (toastViewData == null)
                {
                    toastViewData = CollectionViewSource.GetDefaultView(itemData);
                }
                return toastViewData;
            }
        }

        public SetWaterMarkViewModel()
        {
            this.CloseCommand = new RelayCommand(OnClose);
            this.CancelCommand = new RelayCommand(CancelAction);
            this.TransCommand = new RelayCommand(TransAction);

            // The WaterText setter already fills the preview list with this default text.
            this.WaterText = "PDF转换器";
            this.SlideValue = 0;
            this.OpacityslideValue = 0.5f;

            this.GetListBoxSource();
            // Non-VIP users get CanceEdit set to true.
            this.CanceEdit = SettingService.Instance.IsVip ? false : true;
        }

        public void GetListBoxSource()
        {
            this.itemData.Clear();
            // The preview always holds nine copies of the current text.
            for (int i = 0; i < 9; i++)
            {
                this.itemData.Add(new LimitDataModel() { Name = WaterText });
            }
        }
        public void OnClose()
        {
            NetPowAnalyTool.SendVipRelatedReporty("关闭水印窗", "PDF添加水印", "PDF添加水印");
            this.CloseAction?.Invoke();
        }
        public void CancelAction()
        {
            NetPowAnalyTool.SendVipRelatedReporty("取消水印窗", "PDF添加水印", "PDF添加水印");
            this.CloseAction?.Invoke();
        }
        public void TransAction()
        {
            NetPowAnalyTool.SendVipRelatedReporty("设置水印窗", "PDF添加水印", "PDF添加水印");
            // The dialog is closed before the model is built and handed to SureDelegate.
            this.CloseAction?.Invoke();
            PDFWaterToolModel model = new PDFWaterToolModel() { WaterText = this.WaterText, Opacity = this.OpacityslideValue };

            // Both branches give Size = 1 + slideValue, e.g. slider 0 gives 1, -0.5 gives 0.5 and
            // 0.5 gives 1.5.
            if (slideValue < 0)
            {
                model.Size = 1 + slideValue;
            }
            else
            {
                model.Size = slideValue + 1;
            }


            // TaskModel is passed back as received, so the receiver knows which task the settings
            // belong to.
            this.SureDelegate?.Invoke(model, this.TaskModel);
        }
    }
}
