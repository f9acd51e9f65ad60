namespace PDFConverter.Views
{
    using System.Windows.Controls;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// 设置页面UC
    /// </summary>
    public partial class SettingPageControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingPageControl" /> class.
        /// </summary>
        public SettingPageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// currentLanguageName
        /// </summary>
        public string currentLanguageName = "zh-CN.xaml";

        /// <summary>
        /// 切换语言选择
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection keeps the loaded language.
            if (LanguageCombox.SelectedValue == null)
            {
                return;
            }

            var selectedName = LanguageCombox.SelectedValue?.ToString();

            if (Application.Current.Resources.MergedDictionaries.Count > 0)
            {
                // Finds the loaded language by matching its file name in Source. Every merged
                // dictionary needs a Source, or this throws. The initial field value assumes
                // zh-CN.xaml is loaded at start.
                Application.Current.Resources.MergedDictionaries.Remove(Application.Current.Resources.MergedDictionaries.FirstOrDefault(v => v.Source.ToString().Contains(currentLanguageName)));
            }

            ResourceDictionary resource = new ResourceDictionary();
            // Value is a file name inside the Resources folder.
            resource.Source = new System.Uri(@"\Resources\" + selectedName, System.UriKind.Relative);
            // Added last, so its keys take precedence over earlier dictionaries.
            Application.Current.Resources.MergedDictionaries.Add(resource);

            // Recorded so the next switch removes this dictionary.
            currentLanguageName = selectedName;
        }

        /// <summary>
        /// Category
        /// </summary>
        public class CategoryInfo
        {
            /// <summary>
            /// Gets or sets name
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets value
            /// </summary>
            public string Value { get; set; }
        }

        private void LanguageCombox_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the tree, so the list is built only
            // once.
            if (this.LanguageCombox.ItemsSource != null)
            {
                return;
            }
            List<CategoryInfo> categories = new List<CategoryInfo>();
            // Each Value must name a dictionary file under Resources.
            categories.Add(new CategoryInfo() { Name = "简体中文", Value = "zh-CN.xaml" });
            categories.Add(new CategoryInfo() { Name = "English", Value = "en-US.xaml" });
            categories.Add(new CategoryInfo() { Name = "Deutsch", Value = "de-DE.xaml" });
            categories.Add(new CategoryInfo() { Name = "Español", Value = "es-ES.xaml" });
            categories.Add(new CategoryInfo() { Name = "Français", Value = "fr-FR.xaml" });
            categories.Add(new CategoryInfo() { Name = "日本語", Value = "ja-JP.xaml" });
            categories.Add(new CategoryInfo() { Name = "한국어", Value = "ko-KR.xaml" });
            categories.Add(new CategoryInfo() { Name = "Русский", Value = "ru-RU.xaml" });
            categories.Add(new CategoryInfo() { Name = "Português", Value = "pt-PT.xaml" });
            categories.Add(new CategoryInfo() { Name = "ภาษาไทย", Value = "th-TH.xaml" });
            categories.Add(new CategoryInfo() { Name = "Tiếng Việt", Value = "vi-VN.xaml" });
            this.LanguageCombox.ItemsSource = categories;
            // This raises SelectionChanged, which loads zh-CN.xaml.
            this.LanguageCombox.SelectedIndex = 0;
        }
    }
}
