using System;
using System.Linq;

namespace PDFConverter.Helper
{
    public class DataValidationHelp
    {
        /// <summary>
        /// ToPDF页码页数范围验证
        /// </summary>
        /// <param name="inputRange">输入范围</param>
        /// <param name="totalPage">文件页数</param>
        /// <returns>true:验证成功，false:验证失败</returns>
        public static bool ToPDFSelectRangeValidation(string inputRange,int totalPage)
        {
            // Only this exact literal means "every page" and skips parsing. Any other text must be
            // a single page number or a two-part range.
            if (inputRange.Equals("全部"))
            {
                return true;
            }
            // Empty pieces are dropped, so "3-" and "-3" both become one part and are checked as
            // the single page 3.
            var parts = inputRange.Split(new[] { '-' }, System.StringSplitOptions.RemoveEmptyEntries);

            // 如果范围数量只有1，尝试解析结果页数
            if (parts.Count() == 1)
            {
                int result;
                if (int.TryParse(parts[0], out result))
                {
                    if (result > 0 && result <= totalPage)//判断范围解析是否正常，并且结果必须包含在文档总页数中
                    {
                        return true;
                    }
                }
            }
            else
            {
                int first = 0, second = 0;
                // Each end is checked on its own against 1..totalPage. With totalPage 10, "3-8"
                // passes, while "0-4" and "3-11" fail. Three or more parts fall through to false.
                if (parts.Count() == 2 &&
                    int.TryParse(parts[0], out first) &&
                    int.TryParse(parts[1], out second) &&
                    first > 0 && second > 0 && first <= totalPage && second <= totalPage)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
