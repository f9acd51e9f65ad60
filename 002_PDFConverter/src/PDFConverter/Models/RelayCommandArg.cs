using System.Collections.Generic;

namespace PDFConverter.Models
{
    public class RelayCommandArg
    {
        /// <summary>
        /// Passing null to the constructor keeps this empty list, so Paremeters is never null.
        /// </summary>
        public List<object> Paremeters { get; private set; } = new List<object>();

        public RelayCommandArg()
        {

        }

        public RelayCommandArg(List<object> paremeters)
        {
            if (paremeters != null)
            {
                Paremeters = paremeters;
            }
        }
    }
}
